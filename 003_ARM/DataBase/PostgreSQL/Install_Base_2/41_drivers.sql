-- The meter drivers (Requester): a meter's call number is a number (its address on the line or
-- in a concentrator); the concentrator drivers write it unquoted and read coalesce(callnum, 0).
 ALTER TABLE t_schet ALTER COLUMN callnum TYPE bigint USING nullif(trim(callnum), '')::bigint;
-- The system (write) password of the meters that have one (ZB, Tandem, MetCom); empty: the driver's own.
 ALTER TABLE t_schet ADD COLUMN IF NOT EXISTS syspassw varchar(100);
