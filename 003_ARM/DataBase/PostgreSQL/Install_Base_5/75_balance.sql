-- Balance meters (Balance, 007): the node types of the balance tree (districts, lines, transformer
-- substations), the balance parameters of the nodes (ACC_*) and which node types have them, and
-- the seal types.
INSERT INTO sp_typenode (typedenom, typename, parenttype) VALUES ('REM', 'District', '0');
INSERT INTO sp_typenode (typedenom, typename, parenttype) VALUES ('RES', 'Supply district', '0');
INSERT INTO sp_typenode (typedenom, typename, parenttype) VALUES ('PL', 'Power line', '0');
INSERT INTO sp_typenode (typedenom, typename, parenttype) VALUES ('KTP', 'Transformer substation', '0');
INSERT INTO sp_typenodeparam (idparam, paramdenom, paramtype, nameparam, vocsql, defval, withhistory) VALUES (7501, 'ACC_RES_NUM', 'STR', 'District number in the billing', NULL, '', 0);
INSERT INTO sp_typenodeparam (idparam, paramdenom, paramtype, nameparam, vocsql, defval, withhistory) VALUES (7502, 'ACC_TRANS_POWER', 'VOC', 'Power transformer', 'select idtrans, nametrans from sp_trans where transtype = 1', '', 0);
INSERT INTO sp_typenodeparam (idparam, paramdenom, paramtype, nameparam, vocsql, defval, withhistory) VALUES (7503, 'ACC_TRANS_VOLT', 'VOC', 'Voltage transformer', 'select idtrans, nametrans from sp_trans where transtype = 2', '', 0);
INSERT INTO sp_typenodeparam (idparam, paramdenom, paramtype, nameparam, vocsql, defval, withhistory) VALUES (7504, 'ACC_PRIM_OWNER', 'STR', 'Owner', NULL, '', 0);
INSERT INTO sp_typenodeparam (idparam, paramdenom, paramtype, nameparam, vocsql, defval, withhistory) VALUES (7505, 'ACC_PRIM_WORK', 'STR', 'Switching note', NULL, '', 1);
INSERT INTO sp_typenodeparam (idparam, paramdenom, paramtype, nameparam, vocsql, defval, withhistory) VALUES (7506, 'ACC_PRIM_INPUT', 'STR', 'Input note', NULL, '', 1);
INSERT INTO sp_typenodeparam (idparam, paramdenom, paramtype, nameparam, vocsql, defval, withhistory) VALUES (7507, 'ACC_CONSUMP_F', 'NUM', 'Billed consumption, households', NULL, '', 1);
INSERT INTO sp_typenodeparam (idparam, paramdenom, paramtype, nameparam, vocsql, defval, withhistory) VALUES (7508, 'ACC_CONSUMP_U', 'NUM', 'Billed consumption, legal entities', NULL, '', 1);
INSERT INTO sp_typenodeparamset (typedenom, paramdenom) VALUES ('REM', 'ACC_RES_NUM');
INSERT INTO sp_typenodeparamset (typedenom, paramdenom) VALUES ('RES', 'ACC_RES_NUM');
INSERT INTO sp_typenodeparamset (typedenom, paramdenom) VALUES ('FIDER', 'ACC_TRANS_POWER');
INSERT INTO sp_typenodeparamset (typedenom, paramdenom) VALUES ('FIDER', 'ACC_TRANS_VOLT');
INSERT INTO sp_typenodeparamset (typedenom, paramdenom) VALUES ('KTP', 'ACC_PRIM_OWNER');
INSERT INTO sp_typenodeparamset (typedenom, paramdenom) VALUES ('KTP', 'ACC_PRIM_WORK');
INSERT INTO sp_typenodeparamset (typedenom, paramdenom) VALUES ('KTP', 'ACC_PRIM_INPUT');
INSERT INTO sp_typenodeparamset (typedenom, paramdenom) VALUES ('KTP', 'ACC_CONSUMP_F');
INSERT INTO sp_typenodeparamset (typedenom, paramdenom) VALUES ('KTP', 'ACC_CONSUMP_U');
INSERT INTO sp_list (denom, val, name_param) VALUES ('TYPE_PLOMBA', '1', 'Meter seal');
INSERT INTO sp_list (denom, val, name_param) VALUES ('TYPE_PLOMBA', '2', 'Terminal cover seal');
