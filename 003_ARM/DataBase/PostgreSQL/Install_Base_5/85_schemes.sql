-- Mnemoschemes (ecScheme, 011): the data types an element can show (idparam the type that
-- SchemeDataModule.DataType reads; DATATYPE_METER and DATATYPE_FIDER for every element, the
-- others for their kind of element) and the tariff zone set the options start with.
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (75, 2, 'DATATYPE_METER', 'Readings', 'Data type of a scheme element');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (76, 2, 'DATATYPE_METER', 'Consumption today', 'Data type of a scheme element');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (77, 2, 'DATATYPE_METER', 'Active power', 'Data type of a scheme element');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (80, 2, 'DATATYPE_METER', 'Reactive power', 'Data type of a scheme element');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (81, 2, 'DATATYPE_METER', 'Power factor', 'Data type of a scheme element');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (112, 2, 'DATATYPE_METER', 'A+ of the last 30 min', 'Data type of a scheme element');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (113, 2, 'DATATYPE_METER', 'A- of the last 30 min', 'Data type of a scheme element');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (114, 2, 'DATATYPE_METER', 'R+ of the last 30 min', 'Data type of a scheme element');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (115, 2, 'DATATYPE_METER', 'R- of the last 30 min', 'Data type of a scheme element');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (116, 2, 'DATATYPE_METER', 'Time of the last 30 min', 'Data type of a scheme element');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (186, 2, 'DATATYPE_METER', 'Current A', 'Data type of a scheme element');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (187, 2, 'DATATYPE_METER', 'Current B', 'Data type of a scheme element');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (188, 2, 'DATATYPE_METER', 'Current C', 'Data type of a scheme element');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (189, 2, 'DATATYPE_METER', 'Voltage A', 'Data type of a scheme element');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (190, 2, 'DATATYPE_METER', 'Voltage B', 'Data type of a scheme element');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (191, 2, 'DATATYPE_METER', 'Voltage C', 'Data type of a scheme element');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (333, 2, 'DATATYPE_METER', 'Power A+', 'Data type of a scheme element');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (334, 2, 'DATATYPE_METER', 'Power A-', 'Data type of a scheme element');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (335, 2, 'DATATYPE_METER', 'Power R+', 'Data type of a scheme element');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (336, 2, 'DATATYPE_METER', 'Power R-', 'Data type of a scheme element');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (337, 2, 'DATATYPE_METER', 'Time of the last interval', 'Data type of a scheme element');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (78, 2, 'DATATYPE_FIDER', 'Ammeter type', 'Data type of a scheme element');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (213, 2, 'DATATYPE_FIDER', 'Frequency', 'Data type of a scheme element');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (79, 2, 'DATATYPE_SWITCH', 'Switch state', 'Data type of a scheme element');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (83, 2, 'DATATYPE_GROUP', 'Power of the group', 'Data type of a scheme element');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (84, 2, 'DATATYPE_GROUP', 'Consumption of the group today', 'Data type of a scheme element');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (117, 2, 'DATATYPE_GROUP', 'Group total of the last 30 min', 'Data type of a scheme element');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (203, 2, 'DATATYPE_MEASURER', 'Flow', 'Data type of a scheme element');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (204, 2, 'DATATYPE_MEASURER', 'Flow rate', 'Data type of a scheme element');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (205, 2, 'DATATYPE_MEASURER', 'Pressure', 'Data type of a scheme element');
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (206, 2, 'DATATYPE_MEASURER', 'Temperature', 'Data type of a scheme element');
INSERT INTO sp_seasonw (idstree, name) VALUES (2001, 'Tariff zones');
