-- A configuration and October 2026 data for the checks of the operator's workplace (ARM), on a
-- database made by the install scripts: an object with three metering points of electricity.
-- Point 1 (request point COM1): every 30-minute value of both channels of every day (50 on the
-- 25th, the day of 25 hours), with losses, the manual values of the 5th, readings every day, and
-- events. Point 2 (COM1): nothing from the 10th to the 12th, half of the 20th, 48 values on the
-- 25th, readings of the first zone only. Point 3: no request point and no data.
-- Tariff zones (set 1001): night 00:00-07:00, day 07:00-23:00, evening 23:00-24:00; a power limit
-- of 150 for point 1 in the day zone.
INSERT INTO sp_typenode (typedenom, typename, parenttype) SELECT 'OBJECT', 'Object', '0' WHERE NOT EXISTS (SELECT 1 FROM sp_typenode WHERE typedenom = 'OBJECT');
INSERT INTO t_conftree (idnode, typedenom, nodename, objref, parentref, sortnum, etype) VALUES
 (1, 'OBJECT', 'Substation 1', 0, 0, 1, 1),
 (2, 'FIDER', 'Feeder 1', 1, 1, 1, 1),
 (3, 'FIDER', 'Feeder 2', 2, 1, 2, 1),
 (4, 'FIDER', 'Feeder 3', 3, 1, 3, 1);
INSERT INTO t_fiders (idfiders, idobjects, idtypefider, namefider, etype, idtypecalc, eiccode) VALUES
 (1, 1, 10, 'Feeder 1', 1, 10, '62Z0000000000001'),
 (2, 1, 10, 'Feeder 2', 1, 10, NULL),
 (3, 1, 10, 'Feeder 3', 1, 10, NULL);
INSERT INTO sp_typeschet (idtypeschet, nametypeschet, nametype, schetmode, etype) VALUES (1, 'Check meter', 'Check meter', 1, 1);
INSERT INTO t_schet (idschet, idfiders, idtypeschet, idgrcom, serial, dt_start, isactive, drmeter) VALUES
 (1, 1, 1, 1, 1001, '2026-01-01', 1, 3),
 (2, 2, 1, 1, 1002, '2026-01-01', 1, 3),
 (3, 3, 1, 1, 1003, '2026-01-01', 1, 3);
INSERT INTO t_ports (idports, nameports, idtypeport, rsport, active, portmode) VALUES (1, 'COM1', 1, 1, 1, 0);
INSERT INTO t_portdescr (idports, idfiders) VALUES (1, 1), (1, 2);
INSERT INTO t_reqtree (idnode, parentref, typenode, namenode, objref) VALUES (1, 0, 'PORT', 'COM1', 1), (2, 1, 'FIDER', 'Feeder 1', 1), (3, 1, 'FIDER', 'Feeder 2', 2);

INSERT INTO sp_seasonw (idstree, name) VALUES (1001, 'Two zones');
INSERT INTO t_seasonsmonth (idseason, idmonth) SELECT 1, m FROM generate_series(1, 12) AS m;
INSERT INTO sp_zonenames (idzone, namezone, numzone, color) VALUES (1, 'Night', 1, -3355393), (2, 'Day', 2, -13447), (3, 'Evening', 3, -5192482);
INSERT INTO t_zoneswork (idseason, idzone, startw, endw) VALUES (1, 1, 1, 14), (1, 2, 15, 46), (1, 3, 47, 48);
INSERT INTO t_limits (idseason, idzone, idfiders, dayofmonth, pm, val) SELECT 1, 2, 1, d, 1, 150 FROM generate_series(1, 31) AS d;

-- 30-minute values: 50 + 30 sin over the day, channel 2 a tenth of channel 1.
INSERT INTO d_gr30 (val, real_val, real_val2, val_pokaz, rcode, idfiders, dt, ind, dr, h25)
SELECT v.val * 1.02, v.val * 1.02, v.val, 1000 + v.ind, CASE WHEN d.dt = '2026-10-05' AND v.ind BETWEEN 20 AND 21 THEN 107 ELSE 100 END, 1, d.dt, v.ind, dr.dr, 0
FROM generate_series('2026-10-01'::date, '2026-10-31'::date, '1 day') AS d(dt),
  LATERAL (SELECT i AS ind, round((50 + 30 * sin(i * pi() / 24))::numeric, 3)::float AS val FROM generate_series(1, 48) AS i) v,
  (VALUES (1), (2)) AS dr(dr);
UPDATE d_gr30 SET val = val / 10, real_val = real_val / 10, real_val2 = real_val2 / 10 WHERE idfiders = 1 AND dr = 2;
INSERT INTO d_gr30 (val, real_val, real_val2, rcode, idfiders, dt, ind, dr, h25)
SELECT 40, 40.8, 40, 100, 1, '2026-10-25', i, 1, 1 FROM generate_series(5, 6) AS i;
INSERT INTO d_gr30 (val, real_val, real_val2, val_pokaz, rcode, idfiders, dt, ind, dr, h25)
SELECT 20 + i % 7, 20 + i % 7, 20 + i % 7, 500 + i, 100, 2, d.dt, i, 1, 0
FROM generate_series('2026-10-01'::date, '2026-10-31'::date, '1 day') AS d(dt), generate_series(1, 48) AS i
WHERE d.dt NOT BETWEEN '2026-10-10' AND '2026-10-12' AND NOT (d.dt = '2026-10-20' AND i > 24);
-- The meters' own intervals (30 minutes) as read.
INSERT INTO d_gr (idfiders, dt, ind, val, rcode, val_pokaz, dr, h25) SELECT idfiders, dt, ind, val, rcode, val_pokaz, dr, h25 FROM d_gr30;

-- Daily readings: the total and three zones for point 1, the total only for point 2.
INSERT INTO d_autoread (idfiders, dt, dr, zn1, zn2, zn3, zn4, rcode)
SELECT 1, d.dt, 1, 10000 + extract(day FROM d.dt) * 2400, 3000, 6000, 1000, 100 FROM generate_series('2026-10-01'::date, '2026-10-31'::date, '1 day') AS d(dt);
INSERT INTO d_autoread (idfiders, dt, dr, zn1, rcode)
SELECT 2, d.dt, 1, 5000 + extract(day FROM d.dt) * 1000, 100 FROM generate_series('2026-10-01'::date, '2026-10-31'::date, '1 day') AS d(dt);

-- Events of point 1: a power failure (critical, code 1) on the 3rd, a cover opened (code 5) on the 3rd and the 7th.
INSERT INTO sp_sob (idsob, idtypeschet, namesob, gostcode) VALUES (1, 1, 'Power failure', 1), (5, 1, 'Cover opened', 5);
INSERT INTO d_jurnal (idfiders, dt, idsob) VALUES (1, '2026-10-03 10:15', 1), (1, '2026-10-03 11:00', 5), (1, '2026-10-07 08:30', 5);

-- The poll log of the meter of point 1 on the 5th.
INSERT INTO d_log (dt, idtypemes, val, mes, idapp, idsession, idports) VALUES
 ('2026-10-05 01:00', 7, 0, 'Meter 1001: reading started', 103, 1, 1),
 ('2026-10-05 01:02', 8, 0, 'Meter 1001: 48 values read', 103, 1, 1),
 ('2026-10-05 01:03', 3, 0, 'Port COM1 closed', 103, 1, 1);
