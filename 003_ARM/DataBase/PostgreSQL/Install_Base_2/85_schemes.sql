-- Mnemoschemes (ecScheme, 011): groups of schemes, schemes with their images, the elements drawn
-- on them (el_type 1 meter, 2 switch, 3 feeder, 4 group, 5 invertor, 6 measurer; el_realid the
-- object; el_color a user colour as ARGB, 0 none) and the values each shows (d_type a data type,
-- t_sysparam DATATYPE_*; d_hdirect 0 above, 1 right, 2 below, 3 left, 4 inside, -1 hint).
CREATE TABLE IF NOT EXISTS sh_groups (
  gr_id integer PRIMARY KEY,
  gr_gid integer NOT NULL DEFAULT -1,
  gr_name varchar(255)
);
CREATE TABLE IF NOT EXISTS sh_schema (
  s_id integer PRIMARY KEY,
  s_gid integer NOT NULL,
  s_name varchar(255),
  s_imgname varchar(255),
  s_image bytea
);
CREATE TABLE IF NOT EXISTS sh_elements (
  el_id integer PRIMARY KEY,
  el_sid integer NOT NULL,
  el_realid integer NOT NULL,
  el_type integer NOT NULL,
  el_x1 integer NOT NULL,
  el_x2 integer NOT NULL,
  el_y1 integer NOT NULL,
  el_y2 integer NOT NULL,
  el_color integer NOT NULL DEFAULT 0
);
CREATE INDEX IF NOT EXISTS i_sh_elements ON sh_elements (el_sid);
CREATE TABLE IF NOT EXISTS sh_datas (
  d_id integer PRIMARY KEY,
  d_eid integer NOT NULL,
  d_type integer NOT NULL,
  d_hdirect integer NOT NULL DEFAULT 4,
  d_caption varchar(255)
);
CREATE INDEX IF NOT EXISTS i_sh_datas ON sh_datas (d_eid);
-- Switches shown on schemes (sw_state 0 off, 1 on).
CREATE TABLE IF NOT EXISTS t_switch (
  sw_id integer PRIMARY KEY,
  sw_name varchar(255),
  sw_state integer NOT NULL DEFAULT 1
);
-- Parameters of the groups of feeders (limits in per cent of the zone limit: POWER30, POWER30_MAX,
-- MORNINGLIMIT, MORNINGLIMIT_MAX, EVENINGLIMIT, EVENINGLIMIT_MAX).
CREATE TABLE IF NOT EXISTS gr_groupparam (
  idgr integer NOT NULL,
  paramname varchar(50) NOT NULL,
  val varchar(1000)
);
-- Tariff zone sets (t_seasons.idstree), the months of their seasons, the zones by half-hour
-- interval of the day (startw, endw: 1..48) and the power limits of feeders or groups by zone and
-- day of month (pm 1: the maximum power).
CREATE TABLE IF NOT EXISTS sp_seasonw (
  idstree integer PRIMARY KEY,
  name varchar(100)
);
CREATE TABLE IF NOT EXISTS t_seasonsmonth (
  idseason integer NOT NULL,
  idmonth integer NOT NULL
);
CREATE TABLE IF NOT EXISTS t_zoneswork (
  idseason integer NOT NULL,
  idzone integer NOT NULL,
  startw integer NOT NULL,
  endw integer NOT NULL
);
CREATE TABLE IF NOT EXISTS t_limits (
  idseason integer NOT NULL,
  idzone integer NOT NULL,
  idfiders integer,
  idgr integer,
  dayofmonth integer NOT NULL,
  pm integer NOT NULL DEFAULT 1,
  val double precision
);
