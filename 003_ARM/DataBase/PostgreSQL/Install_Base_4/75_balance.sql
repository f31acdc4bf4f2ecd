-- Balance meters (Balance, 007): the nearest node of a type above a tree node, the reading of a
-- metering point at a moment and its ratio for readings.

-- The nearest node of the type above a tree node (the node itself not counted); -1 with none.
CREATE OR REPLACE FUNCTION fgetparentnodeid(p_idnode integer, p_type varchar) RETURNS integer AS $$
BEGIN
  RETURN coalesce((WITH RECURSIVE up(idnode, parentref, typedenom, lvl) AS (
      SELECT c.idnode, c.parentref, c.typedenom, 0 FROM t_conftree c WHERE c.idnode = p_idnode
      UNION ALL SELECT c.idnode, c.parentref, c.typedenom, u.lvl + 1 FROM t_conftree c JOIN up u ON c.idnode = u.parentref WHERE u.lvl < 100)
    SELECT idnode FROM up WHERE lvl > 0 AND typedenom = p_type ORDER BY lvl LIMIT 1), -1);
END;
$$ LANGUAGE plpgsql VOLATILE;

-- The reading (zn1..zn4 by p_zn) of a metering point's direction on the last day not after the
-- moment (d_autoread); null with none.
CREATE OR REPLACE FUNCTION fgetpokaz(p_idfiders integer, p_dt timestamp with time zone, p_dr integer, p_zn integer) RETURNS double precision AS $$
BEGIN
  RETURN (SELECT CASE p_zn WHEN 2 THEN a.zn2 WHEN 3 THEN a.zn3 WHEN 4 THEN a.zn4 ELSE a.zn1 END
    FROM d_autoread a WHERE a.idfiders = p_idfiders AND a.dr = p_dr AND a.dt <= p_dt ORDER BY a.dt DESC LIMIT 1);
END;
$$ LANGUAGE plpgsql VOLATILE;

-- The ratio a metering point's readings are multiplied by at a moment: its whole transformer ratio
-- (t_fiderskoef.koef), 1 with none set.
CREATE OR REPLACE FUNCTION fgetfiderkoefau(p_idfiders integer, p_dt timestamp with time zone) RETURNS double precision AS $$
BEGIN
  RETURN coalesce((SELECT k.koef FROM t_fiderskoef k WHERE k.idfiders = p_idfiders AND k.dtstart <= p_dt
    AND (k.dtend IS NULL OR k.dtend > p_dt) ORDER BY k.dtstart DESC LIMIT 1), 1);
END;
$$ LANGUAGE plpgsql VOLATILE;
