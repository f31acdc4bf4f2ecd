-- The operator's workplace (ARM): the data analysis names a point's data concentrator and tells
-- whether it is in use.
 ALTER TABLE t_systemuspd ADD COLUMN IF NOT EXISTS nameuspd varchar(255);
 ALTER TABLE t_systemuspd ADD COLUMN IF NOT EXISTS isactive integer DEFAULT 1;
