-- The meters of the ports with their port settings (SchetRequesterThread.InitMeters).
CREATE OR REPLACE VIEW v_meters AS
SELECT s.idschet AS iddevice, s.idfiders, s.idtypeschet, s.serial, s.passw, s.syspassw, s.callnum, s.dt_start, s.dt_end,
  s.needsync, s.minsync, s.maxsync, s.drmeter, s.idsubtypeschet, coalesce(s.np, 0) AS sortnum,
  t.nametypeschet, coalesce(g.value, 30) AS value, p.*
FROM t_schet s
  JOIN t_portdescr d ON d.idfiders = s.idfiders
  JOIN t_ports p ON p.idports = d.idports
  LEFT JOIN sp_typeschet t ON t.idtypeschet = s.idtypeschet
  LEFT JOIN sp_grcom g ON g.idgrcom = s.idgrcom;
