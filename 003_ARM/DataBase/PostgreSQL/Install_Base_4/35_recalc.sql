-- Recalculation functions: a calculated feeder's 30-minute values from its members, the
-- recalculation of a metering point with the calculated feeders it is a member of, a point's
-- consumption for the imbalance, and the nodes of a type under a node.

-- The 30-minute values of a calculated feeder in [p_t1, p_t2): the members' values (real_val) with
-- their sign, times the feeder's factor (CALC_FACE); at each interval only the members of the
-- first priority that has values count (rcode 110 when some of them lack the interval, else 109).
CREATE OR REPLACE FUNCTION recalc_formula(p_idfiders integer, p_t1 timestamp, p_t2 timestamp) RETURNS integer AS $$
DECLARE
  v_formula integer := (SELECT idformula FROM t_fiders WHERE idfiders = p_idfiders);
  v_dr integer;
  v_face double precision;
  n integer;
BEGIN
  v_dr := coalesce((SELECT max(dr) FROM t_formula_member WHERE idformula = v_formula AND idmission = 2),
    (SELECT calcdatadr FROM t_fiders WHERE idfiders = p_idfiders), 1);
  v_face := coalesce((SELECT cast(replace(val, ',', '.') AS double precision) FROM t_fidersparam WHERE idfiders = p_idfiders AND paramname = 'CALC_FACE' LIMIT 1), 1);
  DELETE FROM d_gr30 WHERE idfiders = p_idfiders AND dr = v_dr AND dt >= p_t1 AND dt < p_t2;
  INSERT INTO d_gr30 (val, real_val, real_val2, rcode, idfiders, dt, ind, dr, h25)
  SELECT s.v, s.v, s.v, CASE WHEN s.n < s.total THEN 110 ELSE 109 END, p_idfiders, s.dt, s.ind, v_dr, s.h25
  FROM (
    WITH m AS (SELECT idfiders, dr, CASE WHEN sign = '-' THEN -1 ELSE 1 END AS k, coalesce(priority, 1) AS pr
        FROM t_formula_member WHERE idformula = v_formula AND idmission <> 2),
      v AS (SELECT d.dt, d.ind, d.h25, m.pr, sum(m.k * d.real_val) AS v, count(*) AS n
        FROM d_gr30 d JOIN m ON d.idfiders = m.idfiders AND d.dr = m.dr
        WHERE d.dt >= p_t1 AND d.dt < p_t2 AND d.real_val IS NOT NULL GROUP BY d.dt, d.ind, d.h25, m.pr)
    SELECT v.dt, v.ind, v.h25, v.v * v_face AS v, v.n, (SELECT count(*) FROM m WHERE m.pr = v.pr) AS total
    FROM v WHERE v.pr = (SELECT min(v2.pr) FROM v v2 WHERE v2.dt = v.dt AND v2.ind = v.ind AND v2.h25 = v.h25)) s;
  GET DIAGNOSTICS n = ROW_COUNT;
  RETURN n;
END;
$$ LANGUAGE plpgsql VOLATILE;

-- Recalc (Recalc.RecalcFider): a metering point's 30-minute table from its profile, or a calculated
-- feeder's from its members, in [p_start, p_end) (text dd.MM.yyyy HH:mm:ss), and then each
-- calculated feeder it is a member of. p_mode: 0 automatic, 1 by hand (the same work).
CREATE OR REPLACE FUNCTION recalc(p_idfiders integer, p_start varchar, p_end varchar, p_mode integer) RETURNS integer AS $$
DECLARE
  t1 timestamp := to_timestamp(p_start, 'DD.MM.YYYY HH24:MI:SS')::timestamp;
  t2 timestamp := to_timestamp(p_end, 'DD.MM.YYYY HH24:MI:SS')::timestamp;
  r record;
  n integer := 0;
BEGIN
  IF EXISTS (SELECT 1 FROM t_fiders WHERE idfiders = p_idfiders AND idtypefider = -2 AND idformula IS NOT NULL) THEN
    n := recalc_formula(p_idfiders, t1, t2);
  ELSE
    n := fupdate_gr30(p_idfiders, p_start, p_end);
  END IF;
  FOR r IN SELECT DISTINCT f.idfiders FROM t_formula_member m JOIN t_fiders f ON f.idformula = m.idformula
      WHERE m.idfiders = p_idfiders AND m.idmission <> 2 AND f.idfiders <> p_idfiders LOOP
    n := n + recalc(r.idfiders, p_start, p_end, p_mode);
  END LOOP;
  RETURN n;
END;
$$ LANGUAGE plpgsql VOLATILE;

-- The consumption of a metering point's channel over [p_dt1, p_dt2) for the imbalance: over each
-- part of the period that one ratio holds, the difference of its readings at the part's ends times
-- that ratio; else (a reading missing) the sum of its 30-minute values.
CREATE OR REPLACE FUNCTION consumptionforunbalance(p_idfiders integer, p_dr integer, p_dt1 timestamp, p_dt2 timestamp) RETURNS double precision AS $$
DECLARE
  v double precision;
BEGIN
  IF p_dr IS NULL THEN
    RETURN NULL;
  END IF;
  SELECT CASE WHEN every(d IS NOT NULL) THEN sum(d) END INTO v FROM (
    SELECT ((SELECT max(zn1) FROM d_autoread WHERE idfiders = p_idfiders AND dr = p_dr AND dt = b::date)
      - (SELECT max(zn1) FROM d_autoread WHERE idfiders = p_idfiders AND dr = p_dr AND dt = a::date)) * fgetfiderkoef(p_idfiders, a) AS d
    FROM (SELECT a, lead(a, 1, p_dt2) OVER (ORDER BY a) AS b FROM (SELECT p_dt1 AS a UNION SELECT x FROM t_fiderskoef k, unnest(ARRAY[k.dtstart, k.dtend]) x
      WHERE k.idfiders = p_idfiders AND x > p_dt1 AND x < p_dt2) s) p) q;
  IF v IS NOT NULL THEN
    RETURN v;
  END IF;
  RETURN (SELECT sum(real_val) FROM d_gr30 WHERE idfiders = p_idfiders AND dr = p_dr AND dt >= p_dt1 AND dt < p_dt2);
END;
$$ LANGUAGE plpgsql VOLATILE;

-- The nodes of a type (FIDER, LINK ...) in the subtree of a node, the node itself included.
CREATE OR REPLACE FUNCTION fgetnodenodesid(p_idnode integer, p_type varchar) RETURNS SETOF integer AS $$
BEGIN
  RETURN QUERY SELECT c.idnode FROM t_conftree c WHERE c.idnode IN (SELECT n.id FROM nodetree(p_idnode, 1) n) AND c.typedenom = p_type;
END;
$$ LANGUAGE plpgsql VOLATILE;

-- The number of a node's next bill (GetDataClass.GetBill): the node, the count of its bills plus
-- one and the bill type, as node-count/type.
CREATE OR REPLACE FUNCTION fgetnumbillstr(p_idnode integer, p_type varchar, p_prt varchar, p_dt varchar) RETURNS varchar AS $$
BEGIN
  RETURN p_idnode || '-' || ((SELECT count(*) FROM ibs_bill WHERE noderef = p_idnode) + 1) || '/' || p_type;
END;
$$ LANGUAGE plpgsql VOLATILE;
