-- Core functions over the configuration tree, the metering points and their meters.

-- The meter of a metering point at a moment (null: the current one).
CREATE OR REPLACE FUNCTION fgetidschet(p_idfiders integer, p_dt timestamp) RETURNS integer AS $$
BEGIN
  RETURN (SELECT idschet FROM t_schet
    WHERE idfiders = p_idfiders
      AND (p_dt IS NULL OR ((dt_start IS NULL OR dt_start <= p_dt) AND (dt_end IS NULL OR dt_end > p_dt)))
    ORDER BY (dt_end IS NULL) DESC, dt_start DESC NULLS LAST, idschet DESC LIMIT 1);
END;
$$ LANGUAGE plpgsql VOLATILE;

-- The serial of a metering point's meter at a moment (null: the current one); '' with none.
CREATE OR REPLACE FUNCTION fgetschetserial(p_idfiders integer, p_dt timestamp) RETURNS varchar AS $$
BEGIN
  RETURN coalesce((SELECT serial::varchar FROM t_schet WHERE idschet = fgetidschet(p_idfiders, p_dt)), '');
END;
$$ LANGUAGE plpgsql VOLATILE;

-- Nodes of the configuration tree around a node: 0 its ancestors, itself and its subtree,
-- 1 itself and its subtree, 2 itself and its ancestors.
CREATE OR REPLACE FUNCTION nodetree(p_idnode integer, p_mode integer) RETURNS TABLE (id integer) AS $$
BEGIN
  IF p_mode IN (0, 1) THEN
    RETURN QUERY WITH RECURSIVE down(idnode) AS (
      SELECT c.idnode FROM t_conftree c WHERE c.idnode = p_idnode
      UNION SELECT c.idnode FROM t_conftree c JOIN down d ON c.parentref = d.idnode)
    SELECT down.idnode FROM down;
  END IF;
  IF p_mode IN (0, 2) THEN
    RETURN QUERY WITH RECURSIVE up(idnode, parentref) AS (
      SELECT c.idnode, c.parentref FROM t_conftree c WHERE c.idnode = p_idnode
      UNION SELECT c.idnode, c.parentref FROM t_conftree c JOIN up u ON c.idnode = u.parentref)
    SELECT up.idnode FROM up WHERE p_mode = 2 OR up.idnode <> p_idnode;
  END IF;
END;
$$ LANGUAGE plpgsql VOLATILE;

-- The metering points (FIDER, CALCDATA and LINK nodes) in the subtree of a node.
CREATE OR REPLACE FUNCTION fgetnodefidersid(p_idnode integer) RETURNS TABLE (id integer) AS $$
BEGIN
  RETURN QUERY SELECT DISTINCT c.objref FROM t_conftree c
    WHERE c.idnode IN (SELECT n.id FROM nodetree(p_idnode, 1) n)
      AND c.typedenom IN ('FIDER', 'CALCDATA', 'LINK') AND c.objref IS NOT NULL;
END;
$$ LANGUAGE plpgsql VOLATILE;

-- The names of the tree nodes above a metering point, from the top, joined by ' / '
-- (mode 0; any other mode ends with the point's own node).
CREATE OR REPLACE FUNCTION fgetfiderpath(p_idfiders integer, p_mode integer) RETURNS varchar AS $$
DECLARE
  v_node integer;
BEGIN
  SELECT min(idnode) INTO v_node FROM t_conftree WHERE objref = p_idfiders AND typedenom IN ('FIDER', 'CALCDATA');
  RETURN (WITH RECURSIVE up(idnode, parentref, nodename, lvl) AS (
      SELECT c.idnode, c.parentref, c.nodename, 0 FROM t_conftree c WHERE c.idnode = v_node
      UNION ALL SELECT c.idnode, c.parentref, c.nodename, u.lvl + 1 FROM t_conftree c JOIN up u ON c.idnode = u.parentref)
    SELECT string_agg(nodename, ' / ' ORDER BY lvl DESC) FROM up WHERE p_mode <> 0 OR lvl > 0);
END;
$$ LANGUAGE plpgsql VOLATILE;

-- The name of the nearest node of a type (DISTRICT, OBJECT, ...) above a metering point.
CREATE OR REPLACE FUNCTION fgetnamenodetype(p_idfiders integer, p_type varchar) RETURNS varchar AS $$
DECLARE
  v_node integer;
BEGIN
  SELECT min(idnode) INTO v_node FROM t_conftree WHERE objref = p_idfiders AND typedenom IN ('FIDER', 'CALCDATA');
  RETURN (WITH RECURSIVE up(idnode, parentref, nodename, typedenom, lvl) AS (
      SELECT c.idnode, c.parentref, c.nodename, c.typedenom, 0 FROM t_conftree c WHERE c.idnode = v_node
      UNION ALL SELECT c.idnode, c.parentref, c.nodename, c.typedenom, u.lvl + 1 FROM t_conftree c JOIN up u ON c.idnode = u.parentref)
    SELECT nodename FROM up WHERE typedenom = p_type ORDER BY lvl LIMIT 1);
END;
$$ LANGUAGE plpgsql VOLATILE;

-- The data channels of a metering point: dr 1..4 as the bits 1, 2, 4, 8 of its meter's drmeter.
CREATE OR REPLACE FUNCTION channels_get(p_idfiders integer) RETURNS TABLE (idfiders integer, dr integer, paramref integer, cname varchar, integration integer, unit integer, usekoef integer) AS $$
BEGIN
  RETURN QUERY SELECT p_idfiders, n.dr, 0, ''::varchar, 0, 0, 1
    FROM generate_series(1, 4) AS n(dr)
    WHERE (coalesce((SELECT s.drmeter FROM t_schet s WHERE s.idschet = fgetidschet(p_idfiders, null)), 15) & (1 << (n.dr - 1))) <> 0;
END;
$$ LANGUAGE plpgsql VOLATILE;

CREATE OR REPLACE FUNCTION channels_get_all() RETURNS TABLE (idfiders integer, dr integer, paramref integer, cname varchar, integration integer, unit integer, usekoef integer) AS $$
BEGIN
  RETURN QUERY SELECT c.* FROM t_fiders f, channels_get(f.idfiders) c;
END;
$$ LANGUAGE plpgsql VOLATILE;

-- DM.ExecProc: runs the statement sqlqry(p_ref, 'PG') with the arguments {a}{b}... put in for
-- {0}, {1}, ... and answers OK.
CREATE OR REPLACE FUNCTION fexecproc(p_ref integer, p_params varchar) RETURNS varchar AS $$
DECLARE
  q text;
  a text[];
BEGIN
  SELECT sql_str INTO q FROM sqlqry WHERE sql_id = p_ref AND sql_type = 'PG';
  IF q IS NULL THEN
    RETURN 'Proc not found!';
  END IF;
  a := regexp_split_to_array(substr(coalesce(p_params, ''), 2, length(coalesce(p_params, '')) - 2), '\}\{');
  FOR i IN REVERSE coalesce(array_length(a, 1), 0)..1 LOOP
    q := replace(q, '{' || (i - 1) || '}', a[i]);
  END LOOP;
  EXECUTE q;
  RETURN 'OK';
END;
$$ LANGUAGE plpgsql VOLATILE;
