-- Configuration functions: the nodes around a list of nodes, the channels of calculated data and
-- the 30-minute table of a metering point from its profile with its transformer ratios.

-- nodetree for each node of a comma separated list (mode as nodetree).
CREATE OR REPLACE FUNCTION nodetree2(p_list varchar, p_mode integer) RETURNS TABLE (id integer) AS $$
BEGIN
  RETURN QUERY SELECT DISTINCT n.id FROM unnest(string_to_array(p_list, ',')) AS l(x), LATERAL nodetree(trim(l.x)::integer, p_mode) AS n
    WHERE trim(l.x) <> '';
END;
$$ LANGUAGE plpgsql VOLATILE;

-- The profile (d_gr) of a metering point from t1 to before t2 in half-hours: an hour of a 60-minute
-- meter (sp_grcom.value) fills both its half-hours (ind 2h - 1 at its start, 2h half an hour on,
-- as the hourly layouts add them up) with half its value each, its reading in the first; a quarter
-- of a 15-minute meter fills none (n 0): quarters 2k - 1 and 2k make half-hour k, their values
-- added, at the half-hour's start with the first's reading, as the views add intervals up, with
-- integrity the share of the half-hour they cover (50 for one alone); any other row stays as it is,
-- integrity 100 (a whole interval).
CREATE OR REPLACE FUNCTION fgr30rows(p_idfiders integer, t1 timestamp, t2 timestamp)
  RETURNS TABLE (idfiders integer, dt timestamp, ind integer, val double precision, val_pokaz double precision, rcode integer, dr integer, h25 integer, integrity integer) AS $$
  SELECT d.idfiders, d.dt + k * interval '30 minutes', (d.ind - 1) * c.n + k + 1, d.val / c.n, CASE WHEN k = 0 THEN d.val_pokaz END, d.rcode, d.dr, d.h25, 100
  FROM d_gr d, LATERAL (SELECT CASE (SELECT g.value FROM t_schet s JOIN sp_grcom g ON g.idgrcom = s.idgrcom WHERE s.idschet = fgetidschet(d.idfiders, d.dt)) WHEN 60 THEN 2 WHEN 15 THEN 0 ELSE 1 END AS n) c,
    generate_series(0, c.n - 1) k
  WHERE d.idfiders = p_idfiders AND d.dt >= t1 - interval '30 minutes' AND d.dt < t2
  UNION ALL
  SELECT d.idfiders, min(d.dt) - (min(d.ind) + 1) % 2 * interval '15 minutes', (d.ind + 1) / 2, sum(d.val), min(d.val_pokaz), max(d.rcode), d.dr, d.h25, count(DISTINCT d.ind)::integer * 50
  FROM d_gr d
  WHERE d.idfiders = p_idfiders AND d.dt >= t1 - interval '30 minutes' AND d.dt < t2
    AND (SELECT g.value FROM t_schet s JOIN sp_grcom g ON g.idgrcom = s.idgrcom WHERE s.idschet = fgetidschet(d.idfiders, d.dt)) = 15
  GROUP BY d.idfiders, d.dt::date, (d.ind + 1) / 2, d.dr, d.h25;
$$ LANGUAGE sql STABLE;

-- The 30-minute rows (d_gr30) of a metering point in [p_start, p_end) (text dd.MM.yyyy [HH:mm:ss];
-- null leaves that end open; a start inside a half-hour takes that whole half-hour), remade from its profile in half-hours (fgr30rows): val as read,
-- real_val (and real_val2, the value without losses) times the transformer ratio in force at the
-- interval, integrity as fgr30rows gives it. Forecast values (pr_val) of the period stay.
CREATE OR REPLACE FUNCTION fupdate_gr30(p_idfiders integer, p_start varchar, p_end varchar) RETURNS integer AS $$
DECLARE
  t1 timestamp := coalesce(to_timestamp(p_start, 'DD.MM.YYYY HH24:MI:SS')::timestamp, '-infinity'::timestamp);
  t2 timestamp := coalesce(to_timestamp(p_end, 'DD.MM.YYYY HH24:MI:SS')::timestamp, 'infinity'::timestamp);
  n integer;
BEGIN
  t1 := date_trunc('hour', t1) + coalesce(extract(minute FROM t1)::integer / 30, 0) * interval '30 minutes';
  DELETE FROM d_gr30 WHERE idfiders = p_idfiders AND dt >= t1 AND dt < t2 AND pr_val IS NULL;
  UPDATE d_gr30 SET val = NULL, real_val = NULL, real_val2 = NULL WHERE idfiders = p_idfiders AND dt >= t1 AND dt < t2;
  INSERT INTO d_gr30 (val, real_val, real_val2, val_pokaz, rcode, idfiders, dt, ind, dr, h25, integrity)
  SELECT g.val, g.val * fgetfiderkoef(g.idfiders, g.dt), g.val * fgetfiderkoef(g.idfiders, g.dt), g.val_pokaz, g.rcode, g.idfiders, g.dt, g.ind, g.dr, g.h25, g.integrity
  FROM fgr30rows(p_idfiders, t1, t2) g WHERE g.dt >= t1 AND g.dt < t2
    AND NOT EXISTS (SELECT 1 FROM d_gr30 x WHERE x.idfiders = g.idfiders AND x.dt = g.dt AND x.ind = g.ind AND x.dr = g.dr AND x.h25 = g.h25);
  GET DIAGNOSTICS n = ROW_COUNT;
  UPDATE d_gr30 x SET val = g.val, real_val = g.val * fgetfiderkoef(g.idfiders, g.dt), real_val2 = g.val * fgetfiderkoef(g.idfiders, g.dt), val_pokaz = g.val_pokaz, rcode = g.rcode, integrity = g.integrity
  FROM fgr30rows(p_idfiders, t1, t2) g WHERE x.idfiders = p_idfiders AND g.idfiders = x.idfiders AND g.dt = x.dt AND g.ind = x.ind AND g.dr = x.dr AND g.h25 = x.h25
    AND x.dt >= t1 AND x.dt < t2 AND x.val IS NULL;
  RETURN n;
END;
$$ LANGUAGE plpgsql VOLATILE;

-- The channel rows of calculated data, as t_channels holds them for the feeder: their count.
CREATE OR REPLACE FUNCTION channels_make(p_idfiders integer, p_a integer, p_b integer, p_c integer) RETURNS integer AS $$
BEGIN
  RETURN (SELECT count(*) FROM t_channels c JOIN t_channels_fiders f ON f.noderef = c.noderef WHERE f.fiderref = p_idfiders);
END;
$$ LANGUAGE plpgsql VOLATILE;
