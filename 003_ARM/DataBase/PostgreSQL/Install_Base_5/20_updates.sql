-- Program updates: the heartbeat of aldaRo (time|autostart|state|version|type), which it writes
-- every WriteStateInterval seconds. UPDATE_ENABLE (core) switches the programs' update check.
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (1504, 15, 'UPSERVERSTATE', '', 'Update server heartbeat');
