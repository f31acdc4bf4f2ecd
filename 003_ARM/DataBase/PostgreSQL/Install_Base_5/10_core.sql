-- Core data: the database version and language, system parameters, the first account and the
-- ExecProc dispatcher. Dates in data rows are ISO (the creating session keeps its own datestyle).
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (1, 0, 'DB_VERSION', '5.3.0', 'Database version');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (2, 0, 'DB_LANG', 'en', 'Language of the database texts');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (3, 0, 'UPDATE_ENABLE', '0', 'Programs update themselves from the update server');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (4, 0, 'EXTEND_CONF_TREE', '0', 'Extended configuration tree');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (5, 0, 'USE_CHANNELS', '0', 'Data channels from the channel tables');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (11, 0, 'TARIF_NAME', '1', 'Tariff 1');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (12, 0, 'TARIF_NAME', '2', 'Tariff 2');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (13, 0, 'TARIF_NAME', '3', 'Tariff 3');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (14, 0, 'TARIF_NAME', '4', 'Tariff 4');

-- The administrators group with full rights to every program (100..119) and every list (0 = all).
INSERT INTO web_groups (id, name) VALUES (1, 'Administrators');
INSERT INTO web_users (id, login, fio, closed, blocked, idgr) VALUES (1, 'ec', 'Administrator', 0, 0, 1);
INSERT INTO web_grouplink (idgr, tp, idlink) SELECT 1, tp, 65535 FROM generate_series(100, 119) AS tp;
INSERT INTO web_grouplink (idgr, tp, idlink) SELECT 1, tp, 0 FROM generate_series(0, 6) AS tp;
INSERT INTO web_userlink (iduser, tp, idlink) SELECT 1, tp, 65535 FROM generate_series(100, 119) AS tp;
INSERT INTO web_userlink (iduser, tp, idlink) SELECT 1, tp, 0 FROM generate_series(0, 6) AS tp;

-- DM.ExecProc runs the stored statement sqlqry(n, 'PG') through fexecproc.
INSERT INTO sqlqry (sql_id, sql_type, sql_str) VALUES (0, 'PG', 'select fexecproc({0}, ''{1}'')');
