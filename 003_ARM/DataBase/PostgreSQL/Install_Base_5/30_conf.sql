-- Configuration data: the node types, feeder types and types of calculation, the resources, the
-- energy quantities and units, the default tariff season and the meter parameter statements.
INSERT INTO sp_typenode (typedenom, typename, parenttype) VALUES ('OBJECT', 'Object', '0');
INSERT INTO sp_typenode (typedenom, typename, parenttype) VALUES ('FIDER', 'Metering point', '0');
INSERT INTO sp_typenode (typedenom, typename, parenttype) VALUES ('METER', 'Meter', '-1');
INSERT INTO sp_typenode (typedenom, typename, parenttype) VALUES ('PORT', 'Port', '-1');
INSERT INTO sp_typenode (typedenom, typename, parenttype) VALUES ('LINK', 'Link', '-1');
INSERT INTO sp_typenode (typedenom, typename, parenttype) VALUES ('CALCDATA', 'Calculated data', '-1');
INSERT INTO sp_typenode (typedenom, typename, parenttype) VALUES ('CDDIR', 'Calculated data folder', '0');
INSERT INTO sp_typefiders (idtypefider, nametype) VALUES (-2, 'Calculated data');
INSERT INTO sp_typefiders (idtypefider, nametype) VALUES (10, 'Commercial');
INSERT INTO sp_typefiders (idtypefider, nametype) VALUES (20, 'Technical');
INSERT INTO sp_typecalc (idtypecalc, nametypecalc) VALUES (10, 'Incoming');
INSERT INTO sp_typecalc (idtypecalc, nametypecalc) VALUES (20, 'Outgoing');
INSERT INTO sp_typecalc (idtypecalc, nametypecalc) VALUES (40, 'Cable control');
INSERT INTO sp_typecalc (idtypecalc, nametypecalc) VALUES (60, 'Calculated data');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (301, 0, 'ETYPE', '1', 'Electricity');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (302, 0, 'ETYPE', '2', 'Gas');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (303, 0, 'ETYPE', '3', 'Water');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (304, 0, 'ETYPE', '4', 'Heat');
INSERT INTO sp_quality (idparam, txt, usekoef, dr) VALUES (337, 'Active energy import A+', 1, 1);
INSERT INTO sp_quality (idparam, txt, usekoef, dr) VALUES (338, 'Active energy export A-', 1, 2);
INSERT INTO sp_quality (idparam, txt, usekoef, dr) VALUES (339, 'Reactive energy import R+', 1, 3);
INSERT INTO sp_quality (idparam, txt, usekoef, dr) VALUES (340, 'Reactive energy export R-', 1, 4);
INSERT INTO sp_unit (idunit, nameunit) VALUES (7, 'kWh');
INSERT INTO sp_unit (idunit, nameunit) VALUES (8, 'kvarh');
INSERT INTO sp_grcom (idgrcom, namegrcom) VALUES (40, 'Report');
INSERT INTO sp_grcom (idgrcom, namegrcom) VALUES (50, 'Calculation');
INSERT INTO t_seasons (idseason, idstree, nameseason) VALUES (1, 1001, 'All year');
INSERT INTO sqlqry (sql_id, sql_type, sql_str) VALUES (301, 'PG', 'delete from t_schetparam where idschet = {0} and paramname like ''{1}''');
INSERT INTO sqlqry (sql_id, sql_type, sql_str) VALUES (302, 'PG', 'insert into t_schetparam (idschet, paramname, val) values ({0}, ''{1}'', ''{2}'')');
-- The statements the configuration import runs through DM.ExecProc: a metering point (207: id, name,
-- date, object, type, type of calculation, by hand, resource), a point on a port (210) and a port
-- (219: id, name, port number, speed, address, IP port, modem, modem string, period, date, active,
-- repeats, ..., type, concentrator, read, write, handshake and write delay times, resource, ...).
INSERT INTO sqlqry (sql_id, sql_type, sql_str) VALUES (207, 'PG', 'insert into t_fiders (idfiders, namefider, data_set, modify_date, idobjects, idtypefider, idtypecalc, ismanual, etype) values ({0}, ''{1}'', to_date(''{2}'', ''DD.MM.YYYY''), localtimestamp, {3}, {4}, {5}, {6}, {7})');
INSERT INTO sqlqry (sql_id, sql_type, sql_str) VALUES (210, 'PG', 'insert into t_portdescr (idports, idfiders) values ({0}, {1})');
INSERT INTO sqlqry (sql_id, sql_type, sql_str) VALUES (219, 'PG', 'insert into t_ports (idports, nameports, rsport, speed, ipadres, ipport, ismodem, modemstr, period, lastconn, active, repeatcnt, idtypeport, iduspd, readtm, writetm, handhtm, writedelay) values ({0}, ''{1}'', {2}, coalesce({3}, 9600), nullif(''{4}'', ''null''), {5}, {6}, nullif(''{7}'', ''null''), {8}, to_timestamp(''{9}'', ''DD.MM.YYYY HH24:MI:SS''), {10}, {12}, {13}, {14}, {15}, {16}, {17}, {18})');
