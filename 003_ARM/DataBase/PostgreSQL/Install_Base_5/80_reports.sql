-- Reports: the statements of the dictionaries (ActionsEnum, run by DM.ExecProc), the parameter
-- groups, and the parameters of the report engine with their queries and fields.
INSERT INTO sqlqry (sql_id, sql_type, sql_str) VALUES (801, 'PG', 'insert into rs_vocab (voc_gid, voc_id, voc_txt) values ({0}, {1}, ''{2}'')');
INSERT INTO sqlqry (sql_id, sql_type, sql_str) VALUES (802, 'PG', 'update rs_vocab set voc_txt = ''{0}'' where voc_gid = {1} and voc_id = {2}');
INSERT INTO sqlqry (sql_id, sql_type, sql_str) VALUES (803, 'PG', 'delete from rs_vocab where voc_gid = {0} and voc_id = {1}');
INSERT INTO sqlqry (sql_id, sql_type, sql_str) VALUES (804, 'PG', 'insert into rs_param (p_gid, p_id, p_name) values ({0}, {1}, ''{2}'')');
INSERT INTO sqlqry (sql_id, sql_type, sql_str) VALUES (805, 'PG', 'update rs_param set p_name = ''{0}'' where p_gid = {1} and p_id = {2}');
INSERT INTO sqlqry (sql_id, sql_type, sql_str) VALUES (806, 'PG', 'delete from rs_param where p_gid = {0} and p_id = {1}');

INSERT INTO rs_vocab (voc_gid, voc_id, voc_txt, voc_param) VALUES (1, 1, 'Energy', 0);
INSERT INTO rs_vocab (voc_gid, voc_id, voc_txt, voc_param) VALUES (1, 2, 'Readings', 0);
INSERT INTO rs_vocab (voc_gid, voc_id, voc_txt, voc_param) VALUES (1, 3, 'Headings', 0);

INSERT INTO rep_param (p_id, p_gid, p_name) VALUES (1, 1, 'Energy by days');
INSERT INTO rep_param (p_id, p_gid, p_name) VALUES (2, 2, 'Readings at the start and end');
INSERT INTO rep_param (p_id, p_gid, p_name) VALUES (3, 3, 'Report period');
INSERT INTO rep_sql (sql_pid, sql_mode, sql_txt) VALUES (1, 0, 'select * from frep_energy_day(''{0}'', ''{2}'', ''{3}'')');
INSERT INTO rep_sql (sql_pid, sql_mode, sql_txt) VALUES (2, 0, 'select * from frep_readings(''{0}'', ''{2}'', ''{3}'')');
INSERT INTO rep_sql (sql_pid, sql_mode, sql_txt) VALUES (3, 1, 'select * from frep_period(''{2}'', ''{3}'')');
INSERT INTO rep_paramelements (paramref, elementname, fieldname) VALUES (1, 'No.', 'rownum');
INSERT INTO rep_paramelements (paramref, elementname, fieldname) VALUES (1, 'Point', 'namefider');
INSERT INTO rep_paramelements (paramref, elementname, fieldname) VALUES (1, 'Date', 'dt');
INSERT INTO rep_paramelements (paramref, elementname, fieldname) VALUES (1, 'A+', 'ap');
INSERT INTO rep_paramelements (paramref, elementname, fieldname) VALUES (1, 'A-', 'am');
INSERT INTO rep_paramelements (paramref, elementname, fieldname) VALUES (1, 'R+', 'rp');
INSERT INTO rep_paramelements (paramref, elementname, fieldname) VALUES (1, 'R-', 'rm');
INSERT INTO rep_paramelements (paramref, elementname, fieldname) VALUES (2, 'No.', 'rownum');
INSERT INTO rep_paramelements (paramref, elementname, fieldname) VALUES (2, 'Point', 'namefider');
INSERT INTO rep_paramelements (paramref, elementname, fieldname) VALUES (2, 'Start date', 'dt_beg');
INSERT INTO rep_paramelements (paramref, elementname, fieldname) VALUES (2, 'Start reading', 'val_beg');
INSERT INTO rep_paramelements (paramref, elementname, fieldname) VALUES (2, 'End date', 'dt_end');
INSERT INTO rep_paramelements (paramref, elementname, fieldname) VALUES (2, 'End reading', 'val_end');
INSERT INTO rep_paramelements (paramref, elementname, fieldname) VALUES (2, 'Difference', 'diff');
INSERT INTO rep_paramelements (paramref, elementname, fieldname) VALUES (3, 'Period', 'period');
INSERT INTO rep_paramelements (paramref, elementname, fieldname) VALUES (3, 'From', 'dt_from');
INSERT INTO rep_paramelements (paramref, elementname, fieldname) VALUES (3, 'To', 'dt_to');
