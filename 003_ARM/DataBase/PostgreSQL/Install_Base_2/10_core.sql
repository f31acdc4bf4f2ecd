-- Core tables: system parameters, users and rights, the log, report templates, stored SQL and the
-- common metering tables (configuration tree, metering points, meters, ports, groups, data).
-- MainVar writes dates as dd.MM.yyyy: the database reads them day first.
DO $$ BEGIN EXECUTE format('ALTER DATABASE %I SET datestyle TO %L', current_database(), 'ISO, DMY'); END $$;
-- The role the programs log in with (web_users login ec).
DO $$ BEGIN IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'ec') THEN CREATE ROLE ec LOGIN PASSWORD 'ec'; END IF; END $$;

-- System parameters (insert order: idparam, paramtype, paramname, val, paramdescr).
CREATE TABLE t_sysparam (
  idparam integer,
  paramtype integer,
  paramname varchar(50) NOT NULL,
  val varchar(1000),
  paramdescr varchar(4000)
);
CREATE INDEX i_sysparam_name ON t_sysparam (paramname);

-- Users, groups and their rights: tp 0..6 node/scheme/group/feeder/report/layout/transport lists
-- (idlink 0 = all), tp 100.. = program (AppList) with idlink = AppAccess, tp 1000 = function ids.
CREATE TABLE web_groups (
  id integer PRIMARY KEY,
  name varchar(100) NOT NULL
);
CREATE TABLE web_users (
  id integer PRIMARY KEY,
  login varchar(50) NOT NULL UNIQUE,
  fio varchar(255),
  closed integer NOT NULL DEFAULT 0,
  blocked integer NOT NULL DEFAULT 0,
  idgr integer REFERENCES web_groups (id)
);
CREATE TABLE web_userlink (
  iduser integer NOT NULL,
  tp integer NOT NULL,
  idlink integer NOT NULL
);
CREATE INDEX i_userlink ON web_userlink (iduser, tp);
CREATE TABLE web_grouplink (
  idgr integer NOT NULL,
  tp integer NOT NULL,
  idlink integer NOT NULL
);
CREATE INDEX i_grouplink ON web_grouplink (idgr, tp);

-- The system log (MainVar.ToDbLog).
CREATE TABLE d_log (
  dt timestamp NOT NULL DEFAULT now(),
  idtypemes integer,
  val integer,
  mes varchar(4000),
  idapp integer,
  idsession integer,
  idports integer
);
CREATE INDEX i_log_dt ON d_log (dt);

-- Report templates (BaseUpdate's IMPORT REPORT writes x_bytes as hex text).
CREATE TABLE rt_xls (
  x_id integer PRIMARY KEY,
  x_name varchar(255),
  x_ext varchar(10),
  x_bytes text
);

-- Stored statements per database type (DM.GetSQL, DM.ExecProc).
CREATE TABLE sqlqry (
  sql_id integer NOT NULL,
  sql_type varchar(10) NOT NULL,
  sql_str text,
  PRIMARY KEY (sql_id, sql_type)
);

-- The configuration tree: typedenom FIDER/CALCDATA/LINK nodes point at t_fiders by objref.
CREATE TABLE t_conftree (
  idnode integer PRIMARY KEY,
  typedenom varchar(20) NOT NULL,
  nodename varchar(255),
  objref integer,
  parentref integer,
  sortnum integer DEFAULT 0,
  etype integer DEFAULT 0
);
CREATE INDEX i_conftree_parent ON t_conftree (parentref);
CREATE INDEX i_conftree_obj ON t_conftree (objref);

-- Metering points (feeders) and their parameters.
CREATE TABLE t_fiders (
  idfiders integer PRIMARY KEY,
  idobjects integer DEFAULT 0,
  idtypefider integer,
  namefider varchar(255),
  data_set date,
  modify_date timestamp,
  etype integer DEFAULT 0,
  ismanual integer DEFAULT 0,
  idformula integer,
  calcdatadr integer,
  idtypecalc integer DEFAULT 10,
  eiccode varchar(50)
);
CREATE TABLE t_fidersparam (
  idfiders integer NOT NULL,
  paramname varchar(50) NOT NULL,
  val varchar(1000)
);
CREATE INDEX i_fidersparam ON t_fidersparam (idfiders, paramname);

-- Meter types: schetmode 1,2 meters, 3,5 data concentrators (their points are t_fiderlink masters).
CREATE TABLE sp_typeschet (
  idtypeschet integer PRIMARY KEY,
  nametypeschet varchar(100),
  nametype varchar(100),
  schetmode integer DEFAULT 1,
  etype integer DEFAULT 0
);
CREATE TABLE sp_usertypeschet (
  idsubtype integer PRIMARY KEY,
  idbasictype integer,
  nametype varchar(100)
);

-- Meters of the metering points (the column order is that of the positional inserts).
CREATE TABLE t_schet (
  idschet integer PRIMARY KEY,
  idfiders integer NOT NULL,
  idtypeschet integer,
  idgrcom integer,
  serial numeric(20),
  dt_start date,
  dt_end date,
  callnum varchar(50),
  np integer,
  dt_setup date,
  meterkoef numeric,
  passw varchar(100),
  needsync integer DEFAULT 0,
  minsync integer,
  maxsync integer,
  descr varchar(255),
  isactive integer DEFAULT 1,
  ktt numeric DEFAULT 1,
  ktn numeric DEFAULT 1,
  drmeter integer DEFAULT 15,
  note varchar(255),
  idsubtypeschet integer
);
CREATE INDEX i_schet_fiders ON t_schet (idfiders);
CREATE TABLE t_schetparam (
  idschet integer NOT NULL,
  paramname varchar(50) NOT NULL,
  val varchar(1000)
);
CREATE INDEX i_schetparam ON t_schetparam (idschet, paramname);

-- Node parameters and their types.
CREATE TABLE sp_typenodeparam (
  idparam integer PRIMARY KEY,
  paramdenom varchar(50) NOT NULL,
  paramtype varchar(20),
  nameparam varchar(255),
  vocsql text,
  valsql text,
  defval varchar(255),
  etype integer DEFAULT 0,
  withhistory integer DEFAULT 0,
  ishint integer DEFAULT 0
);
CREATE TABLE t_nodeparam (
  idnode integer NOT NULL,
  paramdenom varchar(50) NOT NULL,
  paramval varchar(1000),
  dateval date,
  iduser integer,
  dateval2 date
);
CREATE INDEX i_nodeparam ON t_nodeparam (idnode, paramdenom);

-- Polling ports and the metering points behind them.
CREATE TABLE t_ports (
  idports integer PRIMARY KEY,
  nameports varchar(100),
  idtypeport integer,
  rsport integer,
  ipport integer,
  ipadres varchar(100),
  period integer,
  lastconn timestamp,
  active integer DEFAULT 1,
  repeatcnt integer DEFAULT 3,
  iduspd integer,
  ismodem integer DEFAULT 0,
  idsector integer DEFAULT 0,
  timeoffset integer DEFAULT 0,
  portmode integer DEFAULT 0,
  useevents integer DEFAULT 0,
  readtm integer DEFAULT 5000
);
CREATE TABLE t_portdescr (
  idports integer NOT NULL,
  idfiders integer NOT NULL
);
CREATE INDEX i_portdescr ON t_portdescr (idfiders);

-- Data concentrator (master) to metering point (slave) links.
CREATE TABLE t_fiderlink (
  idmaster integer NOT NULL,
  idslave integer NOT NULL,
  channel integer DEFAULT 1,
  dr integer DEFAULT 1,
  koef numeric DEFAULT 1
);
CREATE INDEX i_fiderlink_slave ON t_fiderlink (idslave);

-- Groups of metering points.
CREATE TABLE gr_descr (
  idgr integer PRIMARY KEY,
  namegr varchar(255),
  idbypassfider integer,
  bfdirection integer
);
CREATE TABLE gr_sostav (
  idgr integer NOT NULL,
  idfiders integer NOT NULL,
  dr integer,
  znak integer DEFAULT 1,
  parentref integer
);
CREATE INDEX i_gr_sostav ON gr_sostav (idgr);

-- Members of the schemes (sUserInfo: allowed schemes and points).
CREATE TABLE t_treemembers (
  idtree integer NOT NULL,
  idmember integer NOT NULL
);

-- Interval data (ind = interval of the day), 30-minute data and daily readings.
CREATE TABLE d_gr (
  idfiders integer NOT NULL,
  dt timestamp NOT NULL,
  ind integer NOT NULL,
  val double precision,
  rcode integer,
  val_pokaz double precision,
  dr integer NOT NULL,
  h25 integer DEFAULT 0,
  rounded double precision
);
CREATE INDEX i_gr ON d_gr (idfiders, dt, dr);
CREATE TABLE d_gr30 (
  val double precision,
  real_val double precision,
  real_val2 double precision,
  val_pokaz double precision,
  rcode integer,
  idfiders integer NOT NULL,
  dt timestamp NOT NULL,
  ind integer NOT NULL,
  dr integer NOT NULL,
  h25 integer DEFAULT 0,
  integrity integer,
  pr_val double precision
);
CREATE INDEX i_gr30 ON d_gr30 (idfiders, dt, dr);
CREATE TABLE d_autoread (
  idfiders integer NOT NULL,
  dt timestamp NOT NULL,
  dr integer NOT NULL,
  zn1 double precision,
  zn2 double precision,
  zn3 double precision,
  zn4 double precision,
  rcode integer,
  zn1_tech double precision,
  zn2_tech double precision,
  zn3_tech double precision,
  zn4_tech double precision,
  rcode_tech integer
);
CREATE INDEX i_autoread ON d_autoread (idfiders, dt, dr);
