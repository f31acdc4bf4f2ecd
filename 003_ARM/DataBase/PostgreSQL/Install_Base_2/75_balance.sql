-- Balance meters (Balance, 007): the power and voltage transformers with their parameters (SH: the
-- type designation the balance report shows), the switchings of transformer substations (KTP)
-- between line feeders (the first connection is dated 2000-01-01), the documents of the meters
-- (1 act, 2 photo) with their files, the seals of the nodes, and the files kept as blobs (one row
-- per MD5).
CREATE TABLE sp_trans (
  idtrans integer PRIMARY KEY,
  transtype integer NOT NULL,
  nametrans varchar(255)
);
CREATE TABLE sp_transparam (
  idtrans integer NOT NULL,
  paramdenom varchar(50) NOT NULL,
  paramval varchar(255)
);
CREATE INDEX i_transparam ON sp_transparam (idtrans, paramdenom);
CREATE TABLE t_switchktp (
  idktp integer NOT NULL,
  idfider integer NOT NULL,
  dt timestamp NOT NULL
);
CREATE INDEX i_switchktp ON t_switchktp (idktp, dt);
CREATE TABLE t_schetdoc (
  iddoc integer PRIMARY KEY,
  idschet integer NOT NULL,
  doctype integer NOT NULL,
  docname varchar(255),
  docnum varchar(100),
  docdate timestamp,
  active integer DEFAULT 1,
  idfile integer
);
CREATE INDEX i_schetdoc ON t_schetdoc (idschet);
CREATE TABLE t_plomba (
  idplomba integer PRIMARY KEY,
  idnode integer NOT NULL,
  idtype integer,
  plombanumber varchar(100),
  dt_start timestamp,
  dt_end timestamp
);
CREATE TABLE d_files (
  fid integer PRIMARY KEY,
  fmd5 varchar(32),
  fname varchar(255),
  fbytes bytea,
  fext varchar(20)
);
CREATE INDEX i_files_md5 ON d_files (fmd5);
