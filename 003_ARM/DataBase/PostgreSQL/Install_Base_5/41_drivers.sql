-- The meter types the Requester's driver factory (SchetRequesterThread) names, schetmode 3: the
-- concentrators and importers, whose driver reads its metering points as t_fiderlink slaves.
INSERT INTO sp_typeschet (idtypeschet, nametypeschet, nametype, schetmode) VALUES
  (101, 'TechInno', 'TechInno', 3), (102, 'LinkA', 'LinkA', 1), (103, 'ABBAlpha', 'ABBAlpha', 1), (104, 'ABBEAlpha1_0', 'ABBEAlpha1_0', 1), (105, 'LinkEA', 'LinkEA', 1), (106, 'ABBEAlpha1_1', 'ABBEAlpha1_1', 1),
  (107, 'EPQS', 'EPQS', 1), (108, 'RMaus', 'RMaus', 3), (109, 'ZB', 'ZB', 1), (110, 'RNDC', 'RNDC', 3), (111, 'DB_AC', 'DB_AC', 1), (112, 'DB_Energoinvest', 'DB_Energoinvest', 3),
  (113, 'LZQM', 'LZQM', 1), (114, 'EMS', 'EMS', 1), (115, 'DB_RalroLor', 'DB_RalroLor', 3), (116, 'P2LPC', 'P2LPC', 1), (117, 'P2LPC-K587', 'P2LPC-K587', 1), (118, 'PROMETER', 'PROMETER', 1),
  (119, 'Embee', 'Embee', 3), (120, 'Indigo', 'Indigo', 1), (121, 'DB_Intera', 'DB_Intera', 3), (122, 'IRKA', 'IRKA', 1), (123, 'IRKA_P', 'IRKA_P', 1), (124, 'ADDAX', 'ADDAX', 1),
  (125, 'OE_VT', 'OE_VT', 1), (126, 'Svtu10M5MX', 'Svtu10M5MX', 1), (127, 'SpiraxSarcoTVA', 'SpiraxSarcoTVA', 1), (128, 'DB_Altair', 'DB_Altair', 3), (129, 'Multical_66', 'Multical_66', 1), (130, 'Multical_401', 'Multical_401', 1),
  (131, 'SA9x', 'SA9x', 1), (132, 'Conext', 'Conext', 1), (133, 'Svtu10M5MXRP', 'Svtu10M5MXRP', 1), (134, 'EmbeeUNIVERSAL', 'EmbeeUNIVERSAL', 3), (135, 'LEB', 'LEB', 1), (136, 'Torgrids', 'Torgrids', 1),
  (137, 'EC_DC', 'EC_DC', 3), (138, 'DB_RealNet', 'DB_RealNet', 3), (139, 'APATOR_CORAX1', 'APATOR_CORAX1', 1), (140, 'APATOR_CORAX3', 'APATOR_CORAX3', 1), (141, 'RCU01', 'RCU01', 1), (142, 'DB_RMDM', 'DB_RMDM', 3),
  (155, 'Tandem', 'Tandem', 1), (144, 'B25', 'B25', 1), (145, 'Svtu10MMXRP', 'Svtu10MMXRP', 1), (146, 'SEA_ASOE', 'SEA_ASOE', 1), (147, 'MTX_RT6L', 'MTX_RT6L', 3), (148, 'UVR011', 'UVR011', 1),
  (149, 'RegMik', 'RegMik', 3), (150, 'SPE542', 'SPE542', 3), (151, 'DirisA40', 'DirisA40', 1), (152, 'M2M', 'M2M', 1), (153, 'Svtu11TRP', 'Svtu11TRP', 1), (154, 'QUALETO', 'QUALETO', 3),
  (143, 'WELBERO_DC24', 'WELBERO_DC24', 3), (156, 'MTX_RT2', 'MTX_RT2', 3), (157, 'ADDRTR', 'ADDRTR', 3), (158, 'DB_INTEP', 'DB_INTEP', 3), (159, 'Mercury_DCU', 'Mercury_DCU', 3), (160, 'MERIDIAN_DC', 'MERIDIAN_DC', 3),
  (161, 'LE03MQ', 'LE03MQ', 1), (162, 'KCM_DCU05', 'KCM_DCU05', 3), (163, 'DB_Palne', 'DB_Palne', 3), (164, 'GWX_DCU', 'GWX_DCU', 3), (165, 'QALCOSONIC', 'QALCOSONIC', 1), (166, 'SM_200', 'SM_200', 1),
  (167, 'GAMA_G1M', 'GAMA_G1M', 1), (168, 'GAMA_G3M', 'GAMA_G3M', 1), (169, 'STK_10X', 'STK_10X', 1), (170, 'DB_Weather', 'DB_Weather', 3), (171, 'IoT_DCU', 'IoT_DCU', 3), (172, 'MCL_5_10', 'MCL_5_10', 3),
  (173, 'Satec_PM_EM', 'Satec_PM_EM', 1), (174, 'Pulse16', 'Pulse16', 1), (175, 'T550', 'T550', 1), (176, 'UltraHeat_UH50', 'UltraHeat_UH50', 1), (177, 'Ergomera125V', 'Ergomera125V', 1), (178, 'Ergomera125', 'Ergomera125', 1),
  (179, 'Ergomera126G', 'Ergomera126G', 1), (180, 'Ergomera126_09', 'Ergomera126_09', 1), (181, 'Ergomera126P', 'Ergomera126P', 1), (182, 'Ergomera126', 'Ergomera126', 1), (183, 'Ergomera126T', 'Ergomera126T', 3), (184, 'Koda_2', 'Koda_2', 1),
  (185, 'Nemo96HD', 'Nemo96HD', 1), (186, 'Svtu10', 'Svtu10', 1), (187, 'ModbusDev', 'ModbusDev', 1), (188, 'BidDCU', 'BidDCU', 3), (189, 'Zlit_V', 'Zlit_V', 1), (190, 'X12_V', 'X12_V', 1),
  (191, 'MicontP', 'MicontP', 3), (192, 'Esya_HES_DCU', 'Esya_HES_DCU', 3), (193, 'FRER_NANO5H', 'FRER_NANO5H', 1), (194, 'Eastron_SDM72DM', 'Eastron_SDM72DM', 1), (195, 'Eastron_SDM120', 'Eastron_SDM120', 1), (196, 'CHINT_CHS320', 'CHINT_CHS320', 1),
  (197, 'E.NEXT', 'E.NEXT', 1), (198, 'Hiconics', 'Hiconics', 1), (199, 'API_Lora_KTE', 'API_Lora_KTE', 3), (200, 'IRKA_MB', 'IRKA_MB', 1), (201, 'LE03M', 'LE03M', 1), (202, 'DB_NovaSysHeat', 'DB_NovaSysHeat', 3),
  (203, 'DB_NovaSys', 'DB_NovaSys', 3), (204, 'We826T216', 'We826T216', 1), (205, 'OMNIA1', 'OMNIA1', 1), (206, 'OMNIA3', 'OMNIA3', 1), (207, 'IRKA_ASCII', 'IRKA_ASCII', 1), (208, 'HXF300', 'HXF300', 1),
  (209, 'HXE110', 'HXE110', 1), (210, 'Acrel_ADL400', 'Acrel_ADL400', 1), (211, 'Sharky', 'Sharky', 1), (212, 'ModbusMeter', 'ModbusMeter', 1), (213, 'API_OREE', 'API_OREE', 1), (214, '4S4_TD12_DCU', '4S4_TD12_DCU', 3),
  (215, 'EDE1000', 'EDE1000', 1), (216, 'EDE3000', 'EDE3000', 1);
-- Each type's own subtype: the configuration import and the concentrators write a meter's
-- idsubtypeschet as its idtypeschet.
INSERT INTO sp_usertypeschet (idsubtype, idbasictype, nametype) SELECT idtypeschet, idtypeschet, nametype FROM sp_typeschet;
