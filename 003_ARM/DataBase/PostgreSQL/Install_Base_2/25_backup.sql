-- Backup and maintenance (calriVex, 006).
-- The tables of the custom and scheduled backups: backuptype 1 data (copied by period on dt),
-- 2 configuration (copied whole), 3 both; restored in sortnum order, cleared in reverse order.
CREATE TABLE sp_backuptables (
  tablename varchar(100) NOT NULL PRIMARY KEY,
  backuptype integer NOT NULL,
  description varchar(255),
  sortnum integer NOT NULL DEFAULT 0
);

-- Data tables of the metering points beside the core ones: power quality values, the event
-- journal and the reports read from the meters.
CREATE TABLE d_quality (
  idfiders integer NOT NULL,
  dt timestamp NOT NULL,
  idparam integer NOT NULL,
  dr integer NOT NULL DEFAULT 0,
  val double precision,
  rcode integer
);
CREATE TABLE d_jurnal (
  idfiders integer NOT NULL,
  dt timestamp NOT NULL,
  idsob integer NOT NULL,
  val double precision,
  rcode integer
);
CREATE TABLE d_report (
  idfiders integer NOT NULL,
  dt timestamp NOT NULL,
  reptype integer NOT NULL,
  repdata text
);

-- The indexes the maintenance (ServiceDB) rebuilds.
CREATE UNIQUE INDEX pk_d_gr ON d_gr (idfiders, dt, ind, dr, h25);
CREATE INDEX idx_d_gr_dt ON d_gr (dt);
CREATE UNIQUE INDEX pk_d_gr30 ON d_gr30 (idfiders, dt, ind, dr, h25);
CREATE INDEX idx_d_gr30_dt ON d_gr30 (dt);
CREATE UNIQUE INDEX pk_d_autoread ON d_autoread (idfiders, dt, dr);
CREATE INDEX idx_d_autoread ON d_autoread (dt);
CREATE UNIQUE INDEX pk_d_quality ON d_quality (idfiders, dt, idparam, dr);
CREATE INDEX idx_d_quality ON d_quality (dt);
CREATE UNIQUE INDEX pk_d_jurnal ON d_jurnal (idfiders, dt, idsob);
CREATE INDEX idx_d_jurnal ON d_jurnal (dt);
CREATE UNIQUE INDEX pk_d_report ON d_report (idfiders, reptype, dt);
CREATE INDEX idx_d_report ON d_report (dt);
CREATE INDEX idx_d_log_dt ON d_log (dt);
CREATE INDEX idx_d_log_idsession ON d_log (idsession);
