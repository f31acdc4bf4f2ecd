-- The kinds of user scripts (the archive their moments come from) and the script depth in days.
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (3500, 0, 'SCRIPT_TYPE', '0', 'Time');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (3501, 0, 'SCRIPT_TYPE', '1', 'Instant values');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (3502, 0, 'SCRIPT_TYPE', '2', 'Profile');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (3503, 0, 'SCRIPT_TYPE', '3', 'Readings');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (3504, 0, 'SCRIPT_TYPE', '4', 'Events');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (3505, 0, 'SCRIPT_DEEP', '15', 'Days a script goes back');
-- RecalcPakazGr: the reading at each interval of a point's profile from the day's reading and the
-- values of the day up to it ({0} the first day dd.MM.yyyy, {1} the point, {3} the ratio).
INSERT INTO sqlqry (sql_id, sql_type, sql_str) VALUES (58, 'PG', 'UPDATE d_gr g SET val_pokaz = a.zn1 + {3} * (SELECT sum(g2.val) FROM d_gr g2 WHERE g2.idfiders = g.idfiders AND g2.dr = g.dr AND g2.dt >= date_trunc(''day'', g.dt) AND g2.dt <= g.dt) FROM d_autoread a WHERE g.idfiders = {1} AND g.dt >= to_date(''{0}'', ''DD.MM.YYYY'') AND a.idfiders = g.idfiders AND a.dr = g.dr AND a.dt = cast(g.dt AS date) AND a.zn1 IS NOT NULL');
