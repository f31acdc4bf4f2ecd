-- Stand-in for the database of another metering system that the Requester's DB_NovaSys importer
-- reads (PostgreSQL): its meters (meter: id, code, serialnumber), their daily register readings by
-- channel and tariff zone (energysum: tzid 0 the total, 1..4 the zones), half-hour values
-- (res30min) and events (metereventjournal). Two meters with a week of readings to the start of
-- today, each register growing from its start with its daily consumption.
CREATE TABLE meter (id integer PRIMARY KEY, code varchar(32), serialnumber varchar(32));
CREATE TABLE energysum (meterid integer, date timestamp, chanid integer, tzid integer, value double precision);
CREATE TABLE res30min (meterid integer, date timestamp, chanid integer, value double precision, valuefactor double precision, qualitycodeid integer);
CREATE TABLE metereventjournal (meterid integer, since timestamp, till timestamp, paramid integer, information varchar(255));
INSERT INTO meter VALUES (1, '62Z0000000000001', '900001'), (2, '62Z0000000000002', '900002');
INSERT INTO energysum (meterid, date, chanid, tzid, value)
  SELECT m.id, current_date - d, c, z,
    (CASE WHEN z = 0 THEN 1000 * m.id ELSE 400 * m.id + z END) + (7 - d) * (CASE WHEN z = 0 THEN 24 ELSE 8 END) * c
  FROM meter m, generate_series(0, 7) d, generate_series(1, 2) c, generate_series(0, 3) z;
