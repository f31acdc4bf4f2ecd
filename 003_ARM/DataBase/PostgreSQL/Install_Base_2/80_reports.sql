-- Reports (fensaVel, 010): the report definitions of the administration window (rt_*; rt_xls, the
-- stored templates, is a core table) with their dictionaries rs_vocab (voc_gid 0 report groups
-- nested by voc_param, 1 and 2 parameter groups, 3 parameter folders) and rs_param, and those of
-- the report tree and its engine (rep_*): the parameters with their queries (rep_sql, sql_mode 0
-- data, 1 heading only) and the fields they give (rep_paramelements).
CREATE TABLE rs_vocab (
  voc_gid integer NOT NULL,
  voc_id integer NOT NULL,
  voc_txt varchar(255),
  voc_param integer,
  PRIMARY KEY (voc_gid, voc_id)
);
CREATE TABLE rs_param (
  p_id integer PRIMARY KEY,
  p_gid integer NOT NULL,
  p_name varchar(255)
);
CREATE TABLE rt_report (
  r_id integer PRIMARY KEY,
  r_name varchar(255) NOT NULL,
  r_gid integer,
  r_template varchar(1000) DEFAULT '',
  r_info varchar(4000) DEFAULT '',
  r_pagenum integer NOT NULL DEFAULT 1,
  r_docmode integer NOT NULL DEFAULT 0,
  r_xls integer NOT NULL DEFAULT -1,
  r_choosefid integer NOT NULL DEFAULT 0,
  r_copyrow integer NOT NULL DEFAULT 0,
  r_coordrow varchar(50) DEFAULT '',
  r_cnttyperow integer NOT NULL DEFAULT 0,
  r_copycol integer NOT NULL DEFAULT 0,
  r_coordcol varchar(50) DEFAULT '',
  r_cnttypecol integer NOT NULL DEFAULT 0
);
-- A parameter of a report at the cell (pl_x, pl_y) of its set pl_gid.
CREATE TABLE rt_paramlist (
  pl_id integer PRIMARY KEY,
  pl_rid integer NOT NULL,
  pl_pid integer NOT NULL,
  pl_x integer NOT NULL DEFAULT 0,
  pl_y integer NOT NULL DEFAULT 0,
  pl_insert integer NOT NULL DEFAULT 0,
  pl_step integer NOT NULL DEFAULT 0,
  pl_direct integer NOT NULL DEFAULT 0,
  pl_objdirect integer NOT NULL DEFAULT 0,
  pl_edirect integer NOT NULL DEFAULT 0,
  pl_zone integer NOT NULL DEFAULT 0,
  pl_gid integer NOT NULL DEFAULT 0,
  pl_folder integer NOT NULL DEFAULT -1
);
CREATE INDEX i_rt_paramlist ON rt_paramlist (pl_rid);
-- The objects of a report parameter: a point (o_fid) or a group of points (o_fid 0, o_gid).
CREATE TABLE rt_object (
  o_id integer PRIMARY KEY,
  o_plid integer NOT NULL,
  o_fid integer NOT NULL DEFAULT 0,
  o_gid integer NOT NULL DEFAULT 0
);
CREATE INDEX i_rt_object ON rt_object (o_plid);

CREATE TABLE rep_report (
  r_id integer PRIMARY KEY,
  r_name varchar(255) NOT NULL,
  r_gid integer NOT NULL DEFAULT -1,
  r_template varchar(1000) DEFAULT '',
  r_info varchar(4000) DEFAULT '',
  r_pagenum integer NOT NULL DEFAULT 1,
  r_docmode integer NOT NULL DEFAULT 0,
  r_xls integer NOT NULL DEFAULT -1,
  r_choosefid integer NOT NULL DEFAULT 0,
  r_isvedom integer NOT NULL DEFAULT 0,
  r_copyrow integer NOT NULL DEFAULT 0,
  r_coordrow varchar(50) DEFAULT '',
  r_cnttyperow integer NOT NULL DEFAULT 0,
  r_copycol integer NOT NULL DEFAULT 0,
  r_coordcol varchar(50) DEFAULT '',
  r_cnttypecol integer NOT NULL DEFAULT 0
);
CREATE TABLE rep_param (
  p_id integer PRIMARY KEY,
  p_gid integer NOT NULL,
  p_name varchar(255)
);
-- The query of a parameter: {0} the ids of its points, {2} and {3} the start and end of the period.
CREATE TABLE rep_sql (
  sql_pid integer PRIMARY KEY,
  sql_mode integer NOT NULL DEFAULT 0,
  sql_txt text
);
CREATE TABLE rep_paramelements (
  paramref integer NOT NULL,
  elementname varchar(255),
  fieldname varchar(100) NOT NULL
);
-- A parameter of a report: its block (paramcoord, copied for each group of groupfieldname), the
-- directions of its data and groups, and whether rows are inserted for the data.
CREATE TABLE rep_paramlist (
  paramlistid integer PRIMARY KEY,
  reportref integer NOT NULL,
  paramref integer NOT NULL,
  paramcoord varchar(50) DEFAULT '',
  datacoord varchar(50) DEFAULT '',
  datadirect integer NOT NULL DEFAULT 0,
  objdirect integer NOT NULL DEFAULT 0,
  groupfieldname varchar(100) NOT NULL DEFAULT 'nogroup',
  useinsert integer NOT NULL DEFAULT 0
);
CREATE INDEX i_rep_paramlist ON rep_paramlist (reportref);
-- How a field of a report parameter is shown (isshow 0 not, 1 in the heading, 2 in the data, 3 in
-- the data once) at which cell, and its place in the sort order.
CREATE TABLE rep_elementlist (
  paramlistref integer NOT NULL,
  fieldname varchar(100) NOT NULL,
  isshow integer NOT NULL DEFAULT 0,
  rownum integer NOT NULL DEFAULT 1,
  colnum integer NOT NULL DEFAULT 1,
  sortind integer NOT NULL DEFAULT 0
);
CREATE INDEX i_rep_elementlist ON rep_elementlist (paramlistref);
CREATE TABLE rep_object (
  o_id integer NOT NULL,
  o_plid integer NOT NULL
);
CREATE INDEX i_rep_object ON rep_object (o_plid);
