-- Recalculation (Recalc, DataBaseRecalc, ScriptFunc): the queue of feeders to recalculate
-- (t_calc, calcmode 0 the values, 1 the scripts), the user scripts and the nodes they run for,
-- their error texts and mail tasks, the hourly coefficient graphs and control dates of the fill
-- methods, and the sign and priority of a calculated feeder's members.
CREATE TABLE IF NOT EXISTS t_calc (
  idfiders integer,
  dtbegin timestamp,
  dtend timestamp,
  calcmode integer DEFAULT 0,
  modify_date timestamp(3) DEFAULT localtimestamp
);
CREATE TABLE IF NOT EXISTS t_script (
  s_id integer PRIMARY KEY,
  s_name varchar(255),
  s_denom varchar(50),
  s_descr varchar(1000),
  s_text text,
  s_active integer DEFAULT 1,
  s_type integer DEFAULT 0
);
CREATE TABLE IF NOT EXISTS t_script_nodes (
  s_ref integer NOT NULL,
  idnode integer NOT NULL,
  isactive integer DEFAULT 1
);
CREATE TABLE IF NOT EXISTS t_script_errdescr (
  s_ref integer NOT NULL,
  res integer,
  descr varchar(1000),
  priority integer DEFAULT 0
);
CREATE TABLE IF NOT EXISTS t_script_email (
  s_ref integer NOT NULL,
  idtask integer
);
CREATE TABLE IF NOT EXISTS t_pntkoef (
  idtypekoef integer NOT NULL,
  dt date NOT NULL,
  h_num integer NOT NULL,
  val double precision
);
CREATE TABLE IF NOT EXISTS t_vocdate (
  idtypedate integer NOT NULL,
  dateval date NOT NULL
);
 ALTER TABLE t_formula_member ADD COLUMN IF NOT EXISTS sign varchar(1) DEFAULT '+';
 ALTER TABLE t_formula_member ADD COLUMN IF NOT EXISTS priority integer DEFAULT 1;
-- Billing (GetDataClass): the bills of a node with their lines (par = the line's name, val its
-- value), the payments (month_index: the number of the bill paid), the tariffs (comp_ref -1 with
-- class_ref 0: the bank rate of the fines), the companies and the declared volumes.
CREATE TABLE IF NOT EXISTS ibs_bill (
  id integer PRIMARY KEY,
  noderef integer NOT NULL,
  b_d1 date,
  b_d2 date,
  b_type varchar(10),
  b_num varchar(50),
  b_num_old varchar(50),
  b_date timestamp,
  b_user integer,
  d_pay timestamp,
  dateedit timestamp
);
CREATE TABLE IF NOT EXISTS ibs_bill_sub (
  id integer NOT NULL,
  par varchar(50) NOT NULL,
  priz integer DEFAULT 0,
  val varchar(1000)
);
CREATE INDEX IF NOT EXISTS i_ibs_bill_sub ON ibs_bill_sub (id, par);
CREATE TABLE IF NOT EXISTS ibs_pay (
  noderef integer NOT NULL,
  dt timestamp NOT NULL,
  suma numeric,
  month_index varchar(50),
  typepay integer DEFAULT 0
);
CREATE TABLE IF NOT EXISTS ibs_tarif (
  comp_ref integer NOT NULL,
  class_ref integer NOT NULL,
  typetarif integer DEFAULT 0,
  dt timestamp NOT NULL,
  val double precision
);
CREATE TABLE IF NOT EXISTS ibs_company (
  idcomp integer PRIMARY KEY,
  namecomp varchar(255),
  descr varchar(1000)
);
CREATE TABLE IF NOT EXISTS ibs_volumes (
  noderef integer NOT NULL,
  idfiders integer,
  dt_period timestamp,
  vol_decl double precision,
  vol_corr_prev double precision,
  vol_corr_cur double precision,
  vol_fact double precision,
  edit_user integer,
  dateedit timestamp,
  id_zn integer
);
