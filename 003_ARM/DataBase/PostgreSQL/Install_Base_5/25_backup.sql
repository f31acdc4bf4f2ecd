-- Backup and maintenance (calriVex, 006): the tables of the backups, the archive database switch
-- and the indexes ServiceDB rebuilds on the tables of other areas.
INSERT INTO sp_backuptables (tablename, backuptype, description, sortnum) VALUES ('web_groups', 2, 'User groups', 10);
INSERT INTO sp_backuptables (tablename, backuptype, description, sortnum) VALUES ('web_users', 2, 'Users', 11);
INSERT INTO sp_backuptables (tablename, backuptype, description, sortnum) VALUES ('web_grouplink', 2, 'Group rights', 12);
INSERT INTO sp_backuptables (tablename, backuptype, description, sortnum) VALUES ('web_userlink', 2, 'User rights', 13);
INSERT INTO sp_backuptables (tablename, backuptype, description, sortnum) VALUES ('t_conftree', 2, 'Configuration tree', 20);
INSERT INTO sp_backuptables (tablename, backuptype, description, sortnum) VALUES ('t_fiders', 2, 'Metering points', 21);
INSERT INTO sp_backuptables (tablename, backuptype, description, sortnum) VALUES ('t_fidersparam', 2, 'Metering point parameters', 22);
INSERT INTO sp_backuptables (tablename, backuptype, description, sortnum) VALUES ('t_schet', 2, 'Meters', 23);
INSERT INTO sp_backuptables (tablename, backuptype, description, sortnum) VALUES ('t_schetparam', 2, 'Meter parameters', 24);
INSERT INTO sp_backuptables (tablename, backuptype, description, sortnum) VALUES ('t_nodeparam', 2, 'Node parameters', 25);
INSERT INTO sp_backuptables (tablename, backuptype, description, sortnum) VALUES ('t_ports', 2, 'Ports', 26);
INSERT INTO sp_backuptables (tablename, backuptype, description, sortnum) VALUES ('t_portdescr', 2, 'Metering points of the ports', 27);
INSERT INTO sp_backuptables (tablename, backuptype, description, sortnum) VALUES ('t_fiderlink', 2, 'Metering point links', 28);
INSERT INTO sp_backuptables (tablename, backuptype, description, sortnum) VALUES ('gr_descr', 2, 'Groups', 29);
INSERT INTO sp_backuptables (tablename, backuptype, description, sortnum) VALUES ('gr_sostav', 2, 'Group members', 30);
INSERT INTO sp_backuptables (tablename, backuptype, description, sortnum) VALUES ('t_treemembers', 2, 'Scheme members', 31);
INSERT INTO sp_backuptables (tablename, backuptype, description, sortnum) VALUES ('d_gr', 1, 'Interval data', 100);
INSERT INTO sp_backuptables (tablename, backuptype, description, sortnum) VALUES ('d_gr30', 1, 'Half-hour data', 101);
INSERT INTO sp_backuptables (tablename, backuptype, description, sortnum) VALUES ('d_autoread', 1, 'Readings', 102);
INSERT INTO sp_backuptables (tablename, backuptype, description, sortnum) VALUES ('d_quality', 1, 'Quality parameters', 103);
INSERT INTO sp_backuptables (tablename, backuptype, description, sortnum) VALUES ('d_jurnal', 1, 'Event journal', 104);
INSERT INTO sp_backuptables (tablename, backuptype, description, sortnum) VALUES ('d_report', 1, 'Meter reports', 105);
-- 1 shows the archive database in the maintenance window; ARC_BASE_DATE is written by it.
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (250, 0, 'CAN_USE_ARC_BASE', '0', 'The archive database may be made');
-- The script results (35), so that every index of the maintenance list exists.
CREATE TABLE IF NOT EXISTS t_script_result (
  s_ref integer NOT NULL,
  fider_ref integer NOT NULL,
  dt timestamp NOT NULL,
  res double precision,
  reftasksms integer,
  reftaskmail integer
);
CREATE INDEX IF NOT EXISTS pk_ms_archive ON ms_archive (idarc);
CREATE INDEX IF NOT EXISTS pk_ms_archivedata ON ms_archivedata (idarc_ref, row_code);
CREATE INDEX IF NOT EXISTS pk_t_script_res ON t_script_result (s_ref, fider_ref, dt);
CREATE INDEX IF NOT EXISTS idx_t_script_result_sdt ON t_script_result (s_ref, dt);
