-- Polling (Requester): the port settings the drivers read, the polling tree, schedules, remote
-- tasks, the reading switches of the meters, the value tables the stored procedures fill, the
-- work events, the USPD tables and the session numbers.
 ALTER TABLE t_ports ADD COLUMN IF NOT EXISTS speed integer DEFAULT 9600;
 ALTER TABLE t_ports ADD COLUMN IF NOT EXISTS writetm integer DEFAULT 1000;
 ALTER TABLE t_ports ADD COLUMN IF NOT EXISTS writedelay integer DEFAULT 50;
 ALTER TABLE t_ports ADD COLUMN IF NOT EXISTS handhtm integer DEFAULT 500;
 ALTER TABLE t_ports ADD COLUMN IF NOT EXISTS modemstr varchar(255);
 ALTER TABLE t_ports ADD COLUMN IF NOT EXISTS reserveport integer DEFAULT 0;
 ALTER TABLE t_ports ADD COLUMN IF NOT EXISTS reservportlist varchar(255);
-- A port made without its last connection counts from its making, as the code making ports fills it
-- (NetworkPort reads it as a date).
 ALTER TABLE t_ports ALTER COLUMN lastconn SET DEFAULT now();
-- The interval of the profile (minutes) of a meter's data set; the text of an event.
 ALTER TABLE sp_grcom ADD COLUMN IF NOT EXISTS value integer DEFAULT 30;
 ALTER TABLE d_jurnal ADD COLUMN IF NOT EXISTS descr varchar(1000);
CREATE TABLE IF NOT EXISTS sp_typeport (
  idtypeport integer PRIMARY KEY,
  nametypeport varchar(50)
);
-- The polling tree: PORT nodes point at t_ports by objref; node parameters with their dates.
CREATE TABLE IF NOT EXISTS t_reqtree (
  idnode integer PRIMARY KEY,
  typenode varchar(20) NOT NULL,
  namenode varchar(255),
  objref integer,
  parentref integer DEFAULT 0,
  sortnum integer DEFAULT 0
);
CREATE TABLE IF NOT EXISTS t_reqnodeparam (
  idnode integer NOT NULL,
  paramdenom varchar(50) NOT NULL,
  paramval varchar(1000),
  dateval timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS t_portschedule (
  idports integer PRIMARY KEY,
  alltime integer DEFAULT 1,
  daytimeb timestamp,
  daytimee timestamp,
  allweek integer DEFAULT 1,
  dayofweek integer DEFAULT 0,
  allmonth integer DEFAULT 1,
  dayofmonth integer DEFAULT 0
);
-- Remote tasks: devlist "meter [param ...] #command@value", isdone 0 new, 1 done, 2 error.
CREATE TABLE IF NOT EXISTS remotetasks (
  idtask integer PRIMARY KEY,
  idport integer NOT NULL,
  nametask varchar(255),
  devlist varchar(4000),
  dtstart timestamp DEFAULT now(),
  isdone integer NOT NULL DEFAULT 0,
  result varchar(4000),
  idsession varchar(50)
);
CREATE SEQUENCE IF NOT EXISTS seq_idtask_remotetasks;
CREATE TABLE IF NOT EXISTS sp_sob (
  idsob integer NOT NULL,
  idtypeschet integer,
  namesob varchar(255),
  gostcode integer
);
CREATE TABLE IF NOT EXISTS d_forecast (
  idfiders integer NOT NULL,
  dt date NOT NULL,
  ind integer NOT NULL,
  idparam integer NOT NULL,
  val double precision,
  h25 integer DEFAULT 0
);
CREATE TABLE IF NOT EXISTS d_workevent (
  dt timestamp NOT NULL,
  idtype integer NOT NULL,
  idports integer,
  idfiders integer,
  val1 varchar(255),
  val2 varchar(255),
  idapp integer
);
CREATE INDEX i_workevent ON d_workevent (dt);
CREATE TABLE IF NOT EXISTS d_speclog (
  tasktype integer,
  idsession integer,
  dt timestamp,
  mes varchar(4000)
);
CREATE SEQUENCE IF NOT EXISTS seq_idsession;
-- USPD (data concentrators of the suite) behind ports, their meters and platforms.
CREATE TABLE IF NOT EXISTS t_systemuspd (
  iduspd integer PRIMARY KEY,
  idports integer,
  asdu varchar(10),
  needsync integer DEFAULT 0,
  minsync integer DEFAULT 15,
  maxsync integer DEFAULT 300,
  use101 integer DEFAULT 0,
  last_update timestamp
);
CREATE TABLE IF NOT EXISTS t_sostavuspd (
  iduspd integer NOT NULL,
  idcontroller integer NOT NULL,
  auth integer DEFAULT 0,
  idfiders integer,
  nextdate timestamp,
  modify_date timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS t_platform (
  idplatform integer PRIMARY KEY,
  iduspd integer,
  period integer,
  lastconn timestamp,
  readtm integer,
  writetm integer
);
-- Fills of missing data of metering points (t_fillfider) that run after a poll: the kind
-- (typefill), the switch and the named parameters (FILL_TYPE, FILL_RUN_TYPE ...).
CREATE TABLE IF NOT EXISTS t_fill (
  idfill integer PRIMARY KEY,
  namefill varchar(255),
  typefill integer,
  isactive integer DEFAULT 1
);
CREATE TABLE IF NOT EXISTS t_fillfider (
  idfill integer NOT NULL,
  idfiders integer NOT NULL
);
CREATE TABLE IF NOT EXISTS t_fillparams (
  idfill integer NOT NULL,
  paramname varchar(50) NOT NULL,
  val varchar(255)
);
-- The tariff zones (their number in a day's readings, zn2 to zn4) of the seasons' day parts
-- (t_zoneswork).
CREATE TABLE IF NOT EXISTS sp_zonenames (
  idzone integer PRIMARY KEY,
  namezone varchar(100),
  numzone integer,
  color integer
);
