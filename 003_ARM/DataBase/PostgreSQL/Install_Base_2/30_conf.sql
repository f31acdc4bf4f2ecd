-- Configuration (Conf): node types, feeder types and types of calculation, node parameter sets,
-- transformer ratios, bypass journal, nested groups, channels and formulas of calculated data,
-- meters' extra read settings, and the instant values (d_multim) the meter data deletion clears.
CREATE TABLE IF NOT EXISTS sp_typenode (
  typedenom varchar(20) PRIMARY KEY,
  typename varchar(100),
  parenttype varchar(20) DEFAULT '0',
  typepic text
);
CREATE TABLE sp_typefiders (
  idtypefider integer PRIMARY KEY,
  nametype varchar(100)
);
CREATE TABLE sp_typecalc (
  idtypecalc integer PRIMARY KEY,
  nametypecalc varchar(100)
);
-- Which extra parameters (sp_typenodeparam) a node type has.
CREATE TABLE sp_typenodeparamset (
  typedenom varchar(20) NOT NULL,
  paramdenom varchar(50) NOT NULL
);
-- Transformer ratios of a metering point by period (dtend null: the open period).
CREATE TABLE t_fiderskoef (
  idfiders integer NOT NULL,
  dtstart timestamp NOT NULL,
  dtend timestamp,
  ki_h numeric DEFAULT 1,
  ki_l numeric DEFAULT 1,
  ku_h numeric DEFAULT 1,
  ku_l numeric DEFAULT 1,
  koef numeric DEFAULT 1
);
CREATE INDEX i_fiderskoef ON t_fiderskoef (idfiders, dtstart);
-- Switching of a metering point to its bypass (state ON / OFF at dt).
CREATE TABLE t_bypassjournal (
  idfider integer NOT NULL,
  dt timestamp NOT NULL,
  state varchar(10),
  idbpfider integer
);
-- Groups in groups, with the sign of the subgroup.
CREATE TABLE gr_tree (
  parentref integer NOT NULL,
  sonref integer NOT NULL,
  znak integer DEFAULT 1
);
CREATE TABLE IF NOT EXISTS t_seasons (
  idseason integer PRIMARY KEY,
  idstree integer,
  nameseason varchar(100)
);
CREATE TABLE IF NOT EXISTS sp_list (
  denom varchar(50) NOT NULL,
  val varchar(255),
  name_param varchar(255)
);
CREATE TABLE IF NOT EXISTS sp_quality (
  idparam integer PRIMARY KEY,
  txt varchar(255),
  usekoef integer DEFAULT 1,
  dr integer
);
CREATE TABLE IF NOT EXISTS sp_unit (
  idunit integer PRIMARY KEY,
  nameunit varchar(50)
);
CREATE TABLE IF NOT EXISTS sp_grcom (
  idgrcom integer PRIMARY KEY,
  namegrcom varchar(100)
);
-- Formulas of calculated data and their members (idmission 2: the channel the data is kept in).
CREATE TABLE IF NOT EXISTS t_formula (
  idformula integer PRIMARY KEY,
  nameformula varchar(255),
  txt text,
  pic text,
  noderef integer,
  period integer,
  roundmode integer,
  roundkoef numeric,
  fmode integer
);
CREATE TABLE IF NOT EXISTS t_formula_member (
  idformula integer NOT NULL,
  idfiders integer NOT NULL,
  idmission integer,
  dr integer
);
CREATE TABLE IF NOT EXISTS t_channels_tree (
  idnode integer PRIMARY KEY,
  typedenom varchar(20),
  nodename varchar(255),
  descrnode varchar(255),
  parentref integer,
  sortnum integer
);
CREATE TABLE IF NOT EXISTS t_channels_fiders (
  noderef integer NOT NULL,
  fiderref integer NOT NULL
);
CREATE TABLE IF NOT EXISTS t_channels (
  noderef integer NOT NULL,
  paramref integer,
  cname varchar(50),
  integration integer DEFAULT 0,
  unitref integer
);
-- What a meter reads on a port besides its profile (idport 0: on every port).
CREATE TABLE t_schetextparam (
  idschet integer NOT NULL,
  idtable smallint NOT NULL,
  active smallint DEFAULT 1,
  deep smallint DEFAULT 0,
  idport integer DEFAULT 0
);
-- The instant values of a metering point: currents, voltages, angles U^I of the phases and of
-- Ub, Uc to Ua (radians), frequency, active and reactive values of the phases.
CREATE TABLE IF NOT EXISTS d_multim (
  idfiders integer NOT NULL,
  dt timestamp NOT NULL,
  idparam integer,
  val double precision,
  ia double precision, ib double precision, ic double precision,
  ua double precision, ub double precision, uc double precision,
  pfanga double precision, pfangb double precision, pfangc double precision,
  phangb double precision, phangc double precision, freq double precision,
  wa double precision, wb double precision, wc double precision,
  vaa double precision, vab double precision, vac double precision
);
