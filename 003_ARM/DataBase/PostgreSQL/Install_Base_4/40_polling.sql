-- The stored procedures the Requester writes values through (MainVar.MakeExecSQL).

-- A value of a metering point (30_conf's addtodata with the kinds the meters write): p_kind 8 a
-- reading at its moment (d_autoread: p_dr the channel, p_zn the tariff zone, 0 the total in zn1,
-- 1 to 3 in zn2 to zn4); 29 the interval's value and 30 the reading at the interval (d_gr val and
-- val_pokaz: p_zn 1 the repeated hour, p_c the interval or 0 to take it from the time); 7 a quality
-- parameter (d_quality: p_dr its code, p_zn its index, as the phase); p_rcode the result code.
DROP FUNCTION IF EXISTS addtodata(integer, varchar, double precision, integer, integer, integer, integer, integer, integer, integer, integer);
CREATE OR REPLACE FUNCTION addtodata(p_idfiders integer, p_dt varchar, p_val double precision, p_a integer, p_b integer, p_dr integer,
  p_kind integer, p_zn integer, p_source integer, p_rcode integer, p_c integer) RETURNS integer AS $$
DECLARE
  t timestamp := to_timestamp(p_dt, 'DD.MM.YYYY HH24:MI:SS.MS')::timestamp;
  d date := to_timestamp(p_dt, 'DD.MM.YYYY HH24:MI:SS')::date;
  col text := 'zn' || (greatest(least(p_zn, 3), 0) + 1);
  v_ind integer;
BEGIN
  IF p_kind = 8 THEN
    IF NOT EXISTS (SELECT 1 FROM d_autoread WHERE idfiders = p_idfiders AND dt = t AND dr = p_dr) THEN
      INSERT INTO d_autoread (idfiders, dt, dr, rcode) VALUES (p_idfiders, t, p_dr, p_rcode);
    END IF;
    EXECUTE format('UPDATE d_autoread SET %I = $1, rcode = $5 WHERE idfiders = $2 AND dt = $3 AND dr = $4', col)
      USING p_val, p_idfiders, t, p_dr, p_rcode;
    RETURN 1;
  ELSIF p_kind IN (29, 30) THEN
    v_ind := CASE WHEN coalesce(p_c, 0) > 0 THEN p_c ELSE ind(p_idfiders, t) END;
    UPDATE d_gr SET val = CASE WHEN p_kind = 30 THEN val ELSE p_val END, val_pokaz = CASE WHEN p_kind = 30 THEN p_val ELSE val_pokaz END, rcode = p_rcode
      WHERE idfiders = p_idfiders AND date_trunc('day', dt) = d AND ind = v_ind AND dr = p_dr AND h25 = coalesce(p_zn, 0);
    IF NOT FOUND THEN
      INSERT INTO d_gr (idfiders, dt, ind, val, rcode, val_pokaz, dr, h25)
      VALUES (p_idfiders, t, v_ind, CASE WHEN p_kind = 30 THEN NULL ELSE p_val END, p_rcode, CASE WHEN p_kind = 30 THEN p_val END, p_dr, coalesce(p_zn, 0));
    END IF;
    RETURN 1;
  ELSIF p_kind = 7 THEN
    UPDATE d_quality SET val = p_val, rcode = p_rcode WHERE idfiders = p_idfiders AND dt = t AND idparam = p_dr AND dr = coalesce(p_zn, 0);
    IF NOT FOUND THEN
      INSERT INTO d_quality (idfiders, dt, idparam, dr, val, rcode) VALUES (p_idfiders, t, p_dr, coalesce(p_zn, 0), p_val, p_rcode);
    END IF;
    RETURN 1;
  END IF;
  RAISE EXCEPTION 'addtodata: kind % is not stored', p_kind;
END;
$$ LANGUAGE plpgsql VOLATILE;

-- A quality parameter (instant value) of a metering point at a moment.
CREATE OR REPLACE FUNCTION addtoquality(p_idfiders integer, p_dt varchar, p_idparam integer, p_val double precision) RETURNS integer AS $$
DECLARE
  t timestamp := to_timestamp(p_dt, 'DD.MM.YYYY HH24:MI:SS.MS')::timestamp;
BEGIN
  UPDATE d_quality SET val = p_val WHERE idfiders = p_idfiders AND dt = t AND idparam = p_idparam AND dr = 0;
  IF NOT FOUND THEN
    INSERT INTO d_quality (idfiders, dt, idparam, dr, val) VALUES (p_idfiders, t, p_idparam, 0, p_val);
  END IF;
  RETURN 1;
END;
$$ LANGUAGE plpgsql VOLATILE;

-- An event of a meter's journal (once per metering point, moment and event code), with a text.
CREATE OR REPLACE FUNCTION addtolog2(p_idfiders integer, p_dt varchar, p_idsob integer, p_descr varchar) RETURNS integer AS $$
DECLARE
  t timestamp := to_timestamp(p_dt, 'DD.MM.YYYY HH24:MI:SS.MS')::timestamp;
BEGIN
  IF EXISTS (SELECT 1 FROM d_jurnal WHERE idfiders = p_idfiders AND dt = t AND idsob = p_idsob) THEN
    RETURN 0;
  END IF;
  INSERT INTO d_jurnal (idfiders, dt, idsob, descr) VALUES (p_idfiders, t, p_idsob, p_descr);
  RETURN 1;
END;
$$ LANGUAGE plpgsql VOLATILE;

CREATE OR REPLACE FUNCTION addtolog(p_idfiders integer, p_dt varchar, p_idsob integer) RETURNS integer AS $$
BEGIN
  RETURN addtolog2(p_idfiders, p_dt, p_idsob, NULL);
END;
$$ LANGUAGE plpgsql VOLATILE;

-- A forecast value of a half-hour (p_ind) of a day.
CREATE OR REPLACE FUNCTION addtoforecast(p_idfiders integer, p_dt varchar, p_ind integer, p_idparam integer, p_val double precision, p_h25 integer) RETURNS integer AS $$
BEGIN
  DELETE FROM d_forecast WHERE idfiders = p_idfiders AND dt = to_date(p_dt, 'DD.MM.YYYY') AND ind = p_ind AND idparam = p_idparam AND h25 = p_h25;
  INSERT INTO d_forecast (idfiders, dt, ind, idparam, val, h25) VALUES (p_idfiders, to_date(p_dt, 'DD.MM.YYYY'), p_ind, p_idparam, p_val, p_h25);
  RETURN 1;
END;
$$ LANGUAGE plpgsql VOLATILE;

-- The names of the polling tree folders above a node, joined by p_sep.
CREATE OR REPLACE FUNCTION fgetportpath(p_idnode integer, p_sep varchar) RETURNS varchar AS $$
BEGIN
  RETURN (WITH RECURSIVE up(idnode, parentref, namenode, lvl) AS (
      SELECT r.idnode, r.parentref, r.namenode, 0 FROM t_reqtree r WHERE r.idnode = p_idnode
      UNION ALL SELECT r.idnode, r.parentref, r.namenode, u.lvl + 1 FROM t_reqtree r JOIN up u ON r.idnode = u.parentref)
    SELECT coalesce(string_agg(namenode, p_sep ORDER BY lvl DESC), '') FROM up WHERE lvl > 0);
END;
$$ LANGUAGE plpgsql VOLATILE;

-- The names of the polling tree nodes above a port (t_ports.idports), from the top, joined by
-- ' / ' (mode 0; any other mode ends with the port's own node).
CREATE OR REPLACE FUNCTION getportpath(p_idports integer, p_mode integer) RETURNS varchar AS $$
DECLARE
  v_node integer;
BEGIN
  SELECT min(idnode) INTO v_node FROM t_reqtree WHERE objref = p_idports AND typenode = 'PORT';
  RETURN (WITH RECURSIVE up(idnode, parentref, namenode, lvl) AS (
      SELECT r.idnode, r.parentref, r.namenode, 0 FROM t_reqtree r WHERE r.idnode = v_node
      UNION ALL SELECT r.idnode, r.parentref, r.namenode, u.lvl + 1 FROM t_reqtree r JOIN up u ON r.idnode = u.parentref)
    SELECT string_agg(namenode, ' / ' ORDER BY lvl DESC) FROM up WHERE p_mode <> 0 OR lvl > 0);
END;
$$ LANGUAGE plpgsql VOLATILE;

-- The number of the profile interval of a moment in its day (1 = the first), by the interval of
-- the metering point's meter (sp_grcom.value, 30 minutes by default).
CREATE OR REPLACE FUNCTION ind(p_idfiders integer, p_dt timestamp) RETURNS integer AS $$
BEGIN
  RETURN (extract(hour FROM p_dt) * 60 + extract(minute FROM p_dt))::integer / coalesce((SELECT g.value FROM t_schet s JOIN sp_grcom g ON g.idgrcom = s.idgrcom WHERE s.idschet = fgetidschet(p_idfiders, p_dt)), 30) + 1;
END;
$$ LANGUAGE plpgsql VOLATILE;
