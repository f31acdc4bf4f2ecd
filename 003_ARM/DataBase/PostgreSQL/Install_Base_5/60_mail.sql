-- The mail server's data: the classes and formats of the layouts (the parsers of MailServer's
-- CMaketTypes by their codes), the company's code in the layouts, and the switch that keeps a
-- layout's values in ms_archivedata.
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (1510, 0, 'MAKET_CLASS', '1', 'Standard');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (1511, 0, 'MAKET_CLASS', '4', 'Template');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (1512, 0, 'USE_MS_ARCHIVEDATA', '1', 'The values of the layouts are kept in ms_archivedata');
INSERT INTO ms_maket (idmaket, maketname, idclass) VALUES (1, 'Paradox', 1);
INSERT INTO ms_maket (idmaket, maketname, idclass) VALUES (2, '30917T', 1);
INSERT INTO ms_maket (idmaket, maketname, idclass) VALUES (5, 'DES', 1);
INSERT INTO ms_maket (idmaket, maketname, idclass) VALUES (6, 'XML', 1);
INSERT INTO ms_maket (idmaket, maketname, idclass) VALUES (7, 'Excel', 1);
INSERT INTO ms_maket (idmaket, maketname, idclass) VALUES (8, 'EVREVIK', 1);
INSERT INTO ms_maket (idmaket, maketname, idclass) VALUES (9, '30817P', 1);
INSERT INTO ms_maket (idmaket, maketname, idclass) VALUES (10, 'UPPD', 1);
INSERT INTO ms_maket (idmaket, maketname, idclass) VALUES (11, 'Sending', 1);
INSERT INTO ms_maket (idmaket, maketname, idclass) VALUES (4024, '4024', 1);
INSERT INTO ms_maket (idmaket, maketname, idclass) VALUES (30817, '30817', 1);
INSERT INTO ms_maket (idmaket, maketname, idclass) VALUES (30900, '30900', 1);
INSERT INTO ms_maket (idmaket, maketname, idclass) VALUES (30917, '30917', 1);
INSERT INTO sp_descfirma (namefirma, contractid) VALUES ('', 1);
