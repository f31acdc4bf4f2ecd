-- The workplace's counterparty card (001) and bulk operations with smart meters (008): the role of
-- a company (typecomp: 1 supplier, 2 network operator), the managers of the counterparties, the
-- sites of a counterparty (its points with their supplier, operator, consumer class and group),
-- the bulk relay and power limiter tasks with their concentrators and meters (state: eTaskState,
-- type: eTaskType; a meter's status is the concentrator's), and the tree of the functions of the
-- program that the roles grant (web_grouplink tp 1000 holds t_functree ids).
 ALTER TABLE ibs_company ADD COLUMN IF NOT EXISTS typecomp integer DEFAULT 0;
-- The user's name as the bulk operations show who made and who confirmed a task: the login, set by
-- the trigger web_users_un, so that a restore of the users can write the column back.
 ALTER TABLE web_users ADD COLUMN IF NOT EXISTS un varchar(50);
CREATE TABLE IF NOT EXISTS ibs_manager (
  idmanager integer PRIMARY KEY,
  fio varchar(255),
  phone varchar(100),
  email varchar(255)
);
CREATE TABLE IF NOT EXISTS ibs_platform (
  idplatform integer PRIMARY KEY,
  noderef integer NOT NULL,
  idfiders integer,
  idpostach integer,
  idosr integer,
  idclass varchar(50),
  idgr integer,
  dt_start date,
  dt_end date,
  iduser integer
);
CREATE TABLE IF NOT EXISTS t_masstasks (
  idtask integer PRIMARY KEY,
  name varchar(255),
  type integer,
  state integer,
  dtcreate timestamp,
  userid integer,
  adminid integer,
  dtconfirm timestamp,
  dtdone timestamp,
  data varchar(1000),
  info text,
  listeic text
);
CREATE TABLE IF NOT EXISTS t_massdcu (
  idtask integer NOT NULL,
  iddcu integer NOT NULL,
  idondcu integer,
  state integer,
  procdone numeric,
  error text,
  data text
);
CREATE TABLE IF NOT EXISTS t_massfiders (
  idtask integer NOT NULL,
  iddcu integer,
  idf integer NOT NULL,
  eiccode varchar(50),
  idondcu integer,
  status varchar(50),
  error text,
  data text
);
CREATE INDEX IF NOT EXISTS i_massfiders ON t_massfiders (idtask, iddcu);
CREATE TABLE IF NOT EXISTS t_functree (
  idnode integer PRIMARY KEY,
  parentref integer NOT NULL DEFAULT 0,
  nodename varchar(255),
  typedenom varchar(20) NOT NULL,
  iconidx integer DEFAULT 0,
  sortnum integer DEFAULT 0
);
