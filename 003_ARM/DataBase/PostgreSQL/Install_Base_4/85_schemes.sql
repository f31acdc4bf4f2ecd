-- Mnemoschemes (ecScheme, 011): the transformer ratios of a metering point at a moment (1 with
-- none set), the names of the data directions and the power limit of a feeder's zone.

-- The whole ratio (t_fiderskoef.koef) of a metering point at a moment.
CREATE OR REPLACE FUNCTION fgetfiderkoef(p_idfiders integer, p_dt timestamp with time zone) RETURNS double precision AS $$
BEGIN
  RETURN coalesce((SELECT k.koef FROM t_fiderskoef k WHERE k.idfiders = p_idfiders AND k.dtstart <= p_dt
    AND (k.dtend IS NULL OR k.dtend > p_dt) ORDER BY k.dtstart DESC LIMIT 1), 1);
END;
$$ LANGUAGE plpgsql VOLATILE;

-- The current ratio (ki_h / ki_l) of a metering point at a moment.
CREATE OR REPLACE FUNCTION fgetfiderkoefi(p_idfiders integer, p_dt timestamp with time zone) RETURNS double precision AS $$
BEGIN
  RETURN coalesce((SELECT k.ki_h / nullif(k.ki_l, 0) FROM t_fiderskoef k WHERE k.idfiders = p_idfiders AND k.dtstart <= p_dt
    AND (k.dtend IS NULL OR k.dtend > p_dt) ORDER BY k.dtstart DESC LIMIT 1), 1);
END;
$$ LANGUAGE plpgsql VOLATILE;

-- The voltage ratio (ku_h / ku_l) of a metering point at a moment.
CREATE OR REPLACE FUNCTION fgetfiderkoefu(p_idfiders integer, p_dt timestamp with time zone) RETURNS double precision AS $$
BEGIN
  RETURN coalesce((SELECT k.ku_h / nullif(k.ku_l, 0) FROM t_fiderskoef k WHERE k.idfiders = p_idfiders AND k.dtstart <= p_dt
    AND (k.dtend IS NULL OR k.dtend > p_dt) ORDER BY k.dtstart DESC LIMIT 1), 1);
END;
$$ LANGUAGE plpgsql VOLATILE;

-- The name of a data direction: 1 A+, 2 A-, 3 R+, 4 R-.
CREATE OR REPLACE FUNCTION fgetdirectionname(p_dr integer) RETURNS varchar AS $$
BEGIN
  RETURN CASE p_dr WHEN 1 THEN 'A+' WHEN 2 THEN 'A-' WHEN 3 THEN 'R+' WHEN 4 THEN 'R-' ELSE cast(p_dr AS varchar) END;
END;
$$ LANGUAGE plpgsql VOLATILE;

-- The limit (t_limits, kind p_pm) of the feeder of a tree node in a zone (p_idzone; 0: the zone
-- the moment falls in) of the zone set p_idstree, for the month and day of the moment; null with
-- none.
CREATE OR REPLACE FUNCTION fgetzonelimit(p_idnode integer, p_idstree integer, p_idzone integer, p_pm integer, p_dt timestamp) RETURNS double precision AS $$
DECLARE
  v_npp integer := (extract(hour FROM p_dt) * 60 + extract(minute FROM p_dt))::integer / 30 + 1;
BEGIN
  RETURN (SELECT l.val FROM t_limits l
      JOIN t_seasonsmonth sm ON sm.idseason = l.idseason
      JOIN t_zoneswork z ON z.idseason = l.idseason AND z.idzone = l.idzone
    WHERE l.idfiders = (SELECT objref FROM t_conftree WHERE idnode = p_idnode)
      AND sm.idmonth = extract(month FROM p_dt) AND l.dayofmonth = extract(day FROM p_dt) AND l.pm = p_pm
      AND (z.idzone = p_idzone OR (p_idzone = 0 AND v_npp >= z.startw AND v_npp < z.endw))
      AND l.idseason IN (SELECT idseason FROM t_seasons WHERE idstree = p_idstree)
    LIMIT 1);
END;
$$ LANGUAGE plpgsql VOLATILE;
