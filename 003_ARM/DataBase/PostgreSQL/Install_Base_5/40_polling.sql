-- Polling data: the kinds of ports, the last-date and depth queries of the meters (sqlqry,
-- {0} the meter, 20 and 59 giving the moment of the last interval of the profile; for 50: {0}
-- the table, {1} the meter, {2} the port; 56 and 57 the last day reading of a metering point {0}
-- and channel {1} up to {2} (from {3}), the base of the readings recalculated from the profile)
-- and the USPD settings.
INSERT INTO sp_typeport (idtypeport, nametypeport) VALUES (1, 'Ethernet'), (2, 'RS'), (3, 'Modem'), (4, 'Ethernet server'), (5, 'UDP server'), (6, 'File'), (7, 'UDP');
INSERT INTO sp_grcom (idgrcom, namegrcom, value) VALUES (1, '30 minutes', 30), (2, '60 minutes', 60), (3, '15 minutes', 15);
INSERT INTO sqlqry (sql_id, sql_type, sql_str) VALUES (20, 'PG', 'select max(g.dt) from d_gr g, t_schet s where s.idschet = {0} and g.idfiders = s.idfiders and g.val is not null');
INSERT INTO sqlqry (sql_id, sql_type, sql_str) VALUES (26, 'PG', 'select max(dt)::timestamp from d_autoread where idfiders = (select idfiders from t_schet where idschet = {0})');
INSERT INTO sqlqry (sql_id, sql_type, sql_str) VALUES (48, 'PG', 'select max(dt) from d_quality where idfiders = (select idfiders from t_schet where idschet = {0}) and idparam between 1 and 100');
INSERT INTO sqlqry (sql_id, sql_type, sql_str) VALUES (49, 'PG', 'select max(dt) from d_jurnal where idfiders = (select idfiders from t_schet where idschet = {0})');
INSERT INTO sqlqry (sql_id, sql_type, sql_str) VALUES (50, 'PG', 'select coalesce((select max(deep) from t_schetextparam where idschet = {1} and idtable = {0} and coalesce(idport, 0) in (0, {2})), 31)');
INSERT INTO sqlqry (sql_id, sql_type, sql_str) VALUES (56, 'PG', 'select max(dt) from d_autoread where idfiders = {0} and dr = {1} and dt <= {2} and dt >= {3} and zn1 is not null and dt = cast(dt as date)');
INSERT INTO sqlqry (sql_id, sql_type, sql_str) VALUES (57, 'PG', 'select max(dt) from d_autoread where idfiders = {0} and dr = {1} and dt <= {2} and zn1 is not null and dt = cast(dt as date)');
INSERT INTO sqlqry (sql_id, sql_type, sql_str) VALUES (59, 'PG', 'select max(g.dt) from d_gr g, t_schet s where s.idschet = {0} and g.idfiders = s.idfiders and g.val_pokaz is not null');
INSERT INTO sqlqry (sql_id, sql_type, sql_str) VALUES (62, 'PG', 'select max(dt) from d_quality where idfiders = (select idfiders from t_schet where idschet = {0})');
INSERT INTO sqlqry (sql_id, sql_type, sql_str) VALUES (64, 'PG', 'select max(dt)::timestamp from d_gr30 where idfiders = (select idfiders from t_schet where idschet = {0})');
INSERT INTO sqlqry (sql_id, sql_type, sql_str) VALUES (65, 'PG', 'select max(dt) from d_quality where idfiders = (select idfiders from t_schet where idschet = {0}) and idparam > 100');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (401, 0, 'USPD_UPDATE_MODE', '0', 'The Requester sends its meter lists to the USPDs');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (402, 0, 'MIN_VERS_DB_USPD', '1.0', 'Lowest USPD database version');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (403, 0, 'HANDSHAKE_REPEAT', '3', 'Handshake tries of a meter');
