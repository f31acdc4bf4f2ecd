-- A balance configuration and March 2024 readings for the checks of the balance meters (Balance),
-- on a database made by the install scripts. District 1 (billing number 12) / substation
-- PS Pivnichna / line L-10 with its feeder L-10 head, which holds its head meter (meter 1001, ratio
-- 2000, A+ in, A- out) and two transformer substations: KTP-101 (meter 1002, power transformer
-- TM-250, fed by L-10 since 2000-01-01) and KTP-102 (meter 1003, not yet switched to a feeder);
-- line L-11 with its feeder L-11 head and its head meter (meter 1004, A+ in). Daily readings on
-- 1 March, 16 March (KTP-102) and 1 April; a seal on KTP-101.
INSERT INTO t_conftree (idnode, typedenom, nodename, objref, parentref, sortnum, etype) VALUES
 (1, 'REM', 'District 1', NULL, 0, 1, 1),
 (2, 'OBJECT', 'PS Pivnichna', NULL, 1, 1, 1),
 (3, 'PL', 'Line L-10', NULL, 2, 1, 1),
 (4, 'FIDER', 'L-10 head', 1, 3, 1, 1),
 (5, 'KTP', 'KTP-101', NULL, 4, 2, 1),
 (6, 'FIDER', 'KTP-101 meter', 2, 5, 1, 1),
 (7, 'KTP', 'KTP-102', NULL, 4, 3, 1),
 (8, 'FIDER', 'KTP-102 meter', 3, 7, 1, 1),
 (9, 'PL', 'Line L-11', NULL, 2, 2, 1),
 (10, 'FIDER', 'L-11 head', 4, 9, 1, 1),
 (11, 'FIDER', 'L-10 head meter', 1, 4, 1, 1),
 (12, 'FIDER', 'L-11 head meter', 4, 10, 1, 1);
INSERT INTO t_fiders (idfiders, namefider, data_set, idtypefider, idtypecalc, etype) VALUES
 (1, 'L-10 head', '2024-01-01', 10, 40, 1), (2, 'KTP-101 meter', '2024-01-01', 10, 10, 1),
 (3, 'KTP-102 meter', '2024-01-01', 10, 10, 1), (4, 'L-11 head', '2024-01-01', 10, 40, 1);
INSERT INTO t_schet (idschet, idfiders, serial, dt_start, drmeter) VALUES
 (1, 1, 1001, '2024-01-01', 3), (2, 2, 1002, '2024-01-01', 3), (3, 3, 1003, '2024-01-01', 3), (4, 4, 1004, '2024-01-01', 3);
INSERT INTO t_fidersparam (idfiders, paramname, val) VALUES
 (1, 'CALC_DR_IN', '1'), (1, 'CALC_DR_OUT', '2'), (4, 'CALC_DR_IN', '1');
INSERT INTO t_fiderskoef (idfiders, dtstart, ki_h, ki_l, ku_h, ku_l, koef) VALUES (1, '2024-01-01', 100, 5, 10000, 100, 2000);
INSERT INTO d_autoread (idfiders, dt, dr, zn1) VALUES
 (1, '2024-03-01', 1, 1000), (1, '2024-04-01', 1, 1003), (1, '2024-03-01', 2, 50), (1, '2024-04-01', 2, 50.05),
 (2, '2024-03-01', 1, 500), (2, '2024-04-01', 1, 2500),
 (3, '2024-03-01', 1, 200), (3, '2024-03-16', 1, 1700), (3, '2024-04-01', 1, 3300),
 (4, '2024-03-01', 1, 100), (4, '2024-04-01', 1, 1900);
INSERT INTO t_switchktp (idktp, idfider, dt) VALUES (5, 1, '2000-01-01');
INSERT INTO sp_trans (idtrans, transtype, nametrans) VALUES (1, 1, 'TM-250');
INSERT INTO sp_transparam (idtrans, paramdenom, paramval) VALUES (1, 'SH', 'TM-250/10'), (1, 'NOM', '250');
INSERT INTO t_nodeparam (idnode, paramdenom, paramval, dateval) VALUES
 (1, 'ACC_RES_NUM', '12', '2024-01-01'), (6, 'ACC_TRANS_POWER', '1', '2024-01-01'), (5, 'ACC_PRIM_OWNER', 'City utility', '2024-01-01');
INSERT INTO t_plomba (idplomba, idnode, idtype, plombanumber, dt_start) VALUES (1, 5, 1, 'S-555', '2024-03-05');
