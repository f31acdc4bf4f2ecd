-- The operator's workplace (ARM): the tariff zones of the zone sets by season with their names and
-- colours, and the meters' own intervals (d_gr) with the interval length and the ratio in force.
CREATE OR REPLACE VIEW v_zones AS
SELECT z.idseason, s.idstree, z.idzone, z.startw, z.endw, n.namezone, n.color
FROM t_zoneswork z
  JOIN t_seasons s ON s.idseason = z.idseason
  LEFT JOIN sp_zonenames n ON n.idzone = z.idzone;

CREATE OR REPLACE VIEW v_tech_gr AS
SELECT g.idfiders, g.dt, g.ind, g.val, g.rcode, g.val_pokaz, g.dr, g.h25, f.namefider,
  coalesce((SELECT k.koef FROM t_fiderskoef k WHERE k.idfiders = g.idfiders AND k.dtstart <= g.dt
    AND (k.dtend IS NULL OR k.dtend > g.dt) ORDER BY k.dtstart DESC LIMIT 1), 1) AS koef,
  coalesce(c.value, 30) AS grinterval
FROM d_gr g
  JOIN t_fiders f ON f.idfiders = g.idfiders
  LEFT JOIN t_schet s ON s.idfiders = g.idfiders AND (s.dt_start IS NULL OR s.dt_start <= g.dt) AND (s.dt_end IS NULL OR s.dt_end > g.dt)
  LEFT JOIN sp_grcom c ON c.idgrcom = s.idgrcom;
