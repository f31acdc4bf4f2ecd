-- The configuration tree with what its nodes show: the type of the feeder or meter, a removed
-- meter (del), the meter's mode and type name, a node locked by its READONLY parameter.
CREATE OR REPLACE VIEW v_conf_tree AS
SELECT t.idnode, t.typedenom, t.nodename, t.objref, t.parentref, coalesce(t.sortnum, 0) AS sortnum, coalesce(t.etype, 0) AS etype,
  coalesce(s.idtypeschet, f.idtypefider, 0) AS idtype,
  coalesce(n.typename, t.typedenom) AS typename,
  CASE WHEN s.dt_end IS NOT NULL THEN 1 ELSE 0 END AS del,
  coalesce(ts.schetmode, 0) AS schetmode,
  CASE WHEN EXISTS (SELECT 1 FROM t_nodeparam p WHERE p.idnode = t.idnode AND p.paramdenom = 'READONLY' AND p.paramval = '1') THEN 1 ELSE 0 END AS rdonly,
  coalesce(ts.nametypeschet, '') AS nametypeschet
FROM t_conftree t
  LEFT JOIN t_schet s ON t.typedenom = 'METER' AND s.idschet = t.objref
  LEFT JOIN sp_typeschet ts ON ts.idtypeschet = s.idtypeschet
  LEFT JOIN t_fiders f ON t.typedenom IN ('FIDER', 'CALCDATA', 'LINK', 'TARIFF', 'MANUNBAL') AND f.idfiders = t.objref
  LEFT JOIN sp_typenode n ON n.typedenom = t.typedenom;

-- The workplace tree: the configuration tree without meters, a feeder with the serial number and
-- type of its current meter.
CREATE OR REPLACE VIEW v_view_tree AS
SELECT t.idnode, t.typedenom, t.nodename, t.objref, t.parentref, coalesce(t.sortnum, 0) AS sortnum, coalesce(t.etype, 0) AS etype,
  m.serial, coalesce(ts.nametypeschet, '') AS nametypeschet
FROM t_conftree t
  LEFT JOIN t_schet m ON t.typedenom IN ('FIDER', 'LINK') AND m.idschet = (SELECT s.idschet FROM t_schet s WHERE s.idfiders = t.objref
    ORDER BY (s.dt_end IS NULL) DESC, s.dt_start DESC NULLS LAST, s.idschet DESC LIMIT 1)
  LEFT JOIN sp_typeschet ts ON ts.idtypeschet = m.idtypeschet
WHERE t.typedenom <> 'METER';

-- The configuration as IEConf exports it to a spreadsheet and imports it back, one row per metering
-- point (its first port): the point's number and resource (or LINK), name, EIC, current meter with
-- its type, channels (TypeIzm) and call number, the ratios "high/low", the concentrator or the port
-- with its type, number, address, period and polling-tree position, the accuracy classes, the
-- directions of the imbalance and the phase count; idfiders and idports last (the import leaves
-- those two out, the export fills grp).
CREATE OR REPLACE VIEW v_conf_export AS
SELECT t.sortnum AS sortnumfider,
  CASE WHEN t.typedenom = 'LINK' THEN 'LINK' ELSE coalesce((SELECT min(e.paramdescr) FROM t_sysparam e WHERE e.paramname = 'ETYPE' AND e.val = cast(t.etype AS varchar)), '') END AS etype,
  f.namefider, f.eiccode, cast(s.serial AS varchar) AS serial,
  tf.nametype, tc.nametypecalc, ts.nametypeschet,
  CASE WHEN s.idschet IS NULL THEN '' ELSE concat(CASE WHEN s.drmeter & 1 <> 0 THEN '1' END, CASE WHEN s.drmeter & 2 <> 0 THEN '2' END,
    CASE WHEN s.drmeter & 4 <> 0 THEN '3' END, CASE WHEN s.drmeter & 8 <> 0 THEN '4' END) END AS typeizm,
  cast(s.meterkoef AS varchar) AS meterkoef, cast(s.np AS varchar) AS np,
  concat(s.callnum, (SELECT concat('(', min(sp.val), ')') FROM t_schetparam sp WHERE sp.idschet = s.idschet AND sp.paramname = 'REP_CALLNUM' HAVING min(sp.val) IS NOT NULL)) AS callnum,
  coalesce((SELECT concat(k.ki_h, '/', k.ki_l) FROM t_fiderskoef k WHERE k.idfiders = f.idfiders ORDER BY k.dtend IS NULL DESC, k.dtstart DESC LIMIT 1), '1/1') AS koefi,
  coalesce((SELECT concat(k.ku_h, '/', k.ku_l) FROM t_fiderskoef k WHERE k.idfiders = f.idfiders ORDER BY k.dtend IS NULL DESC, k.dtstart DESC LIMIT 1), '1/1') AS koefu,
  coalesce((SELECT min(ms.descr) FROM t_fiderlink l JOIN t_schet ms ON ms.idfiders = l.idmaster AND ms.dt_end IS NULL
    JOIN sp_typeschet mt ON mt.idtypeschet = ms.idtypeschet AND mt.schetmode IN (3, 5) WHERE l.idslave = f.idfiders), '-') AS nameuspd,
  coalesce(p.nameports, '') AS nameports, coalesce(tp.nametypeport, '') AS nametypeport,
  cast(CASE WHEN tp.nametypeport = 'Ethernet' THEN p.ipport ELSE p.rsport END AS varchar) AS port,
  CASE WHEN tp.nametypeport = 'Modem' THEN p.modemstr ELSE p.ipadres END AS address,
  cast(p.period AS varchar) AS period, cast('' AS varchar) AS grp,
  (SELECT min(r.sortnum) FROM t_reqtree r WHERE r.typenode = 'PORT' AND r.objref = p.idports) AS sortnumport,
  (SELECT min(fp.val) FROM t_fidersparam fp WHERE fp.idfiders = f.idfiders AND fp.paramname = 'ACCURACY_CLASS_TI') AS ti,
  (SELECT min(fp.val) FROM t_fidersparam fp WHERE fp.idfiders = f.idfiders AND fp.paramname = 'ACCURACY_CLASS_TU') AS tu,
  (SELECT CASE min(fp.val) WHEN '1' THEN 'A+' WHEN '2' THEN 'A-' ELSE '' END FROM t_fidersparam fp WHERE fp.idfiders = f.idfiders AND fp.paramname = 'CALC_DR_IN') AS drin,
  (SELECT CASE min(fp.val) WHEN '1' THEN 'A+' WHEN '2' THEN 'A-' ELSE '' END FROM t_fidersparam fp WHERE fp.idfiders = f.idfiders AND fp.paramname = 'CALC_DR_OUT') AS drout,
  (SELECT min(sp.val) FROM t_schetparam sp WHERE sp.idschet = s.idschet AND sp.paramname = 'ACCURACY_CLASS') AS ac,
  (SELECT min(fp.val) FROM t_fidersparam fp WHERE fp.idfiders = f.idfiders AND fp.paramname = 'PHASE_CNT') AS fcnt,
  cast(s.isactive AS varchar) AS schet_active, cast(p.active AS varchar) AS port_active,
  f.idfiders, cast(coalesce(cast(p.idports AS varchar), '-') AS varchar) AS idports
FROM t_conftree t
  JOIN t_fiders f ON f.idfiders = t.objref
  LEFT JOIN t_schet s ON s.idschet = (SELECT m.idschet FROM t_schet m WHERE m.idfiders = f.idfiders
    ORDER BY (m.dt_end IS NULL) DESC, m.dt_start DESC NULLS LAST, m.idschet DESC LIMIT 1)
  LEFT JOIN sp_typeschet ts ON ts.idtypeschet = s.idtypeschet
  LEFT JOIN sp_typefiders tf ON tf.idtypefider = f.idtypefider
  LEFT JOIN sp_typecalc tc ON tc.idtypecalc = f.idtypecalc
  LEFT JOIN t_ports p ON p.idports = (SELECT min(d.idports) FROM t_portdescr d WHERE d.idfiders = f.idfiders)
  LEFT JOIN sp_typeport tp ON tp.idtypeport = p.idtypeport
WHERE t.typedenom IN ('FIDER', 'LINK');
