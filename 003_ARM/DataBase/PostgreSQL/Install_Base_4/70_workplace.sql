-- The operator's workplace (ARM): the time text of an interval of the day, the power limit of a
-- point's node at a moment, and the result codes of a point's data in a period.

-- Interval p_ind (from 1) of p_minutes minutes as HH:MM-HH:MM (the last one ends at 24:00).
CREATE OR REPLACE FUNCTION fintervaltostr(p_ind integer, p_minutes integer) RETURNS varchar AS $$
DECLARE
  b integer := (p_ind - 1) * p_minutes;
  e integer := p_ind * p_minutes;
BEGIN
  RETURN lpad((b / 60)::varchar, 2, '0') || ':' || lpad((b % 60)::varchar, 2, '0') || '-'
    || lpad((e / 60)::varchar, 2, '0') || ':' || lpad((e % 60)::varchar, 2, '0');
END;
$$ LANGUAGE plpgsql VOLATILE;

-- The limit (t_limits, kind p_pm) of the point of a tree node in the zone of the zone set p_idstree
-- that the moment falls in (fgetzonelimit with no zone given).
CREATE OR REPLACE FUNCTION fgetlimit(p_idnode integer, p_idstree integer, p_pm integer, p_dt timestamp) RETURNS double precision AS $$
BEGIN
  RETURN fgetzonelimit(p_idnode, p_idstree, 0, p_pm, p_dt);
END;
$$ LANGUAGE plpgsql VOLATILE;

-- The result codes of a point's 30-minute data of a channel in [p_dt1, p_dt2): "code_count" items
-- joined by commas, the codes other than the meter's own data (100) first, each by its count; null
-- with no data.
CREATE OR REPLACE FUNCTION rcode_gr_stat(p_idfiders integer, p_dr varchar, p_dt1 timestamp with time zone, p_dt2 timestamp with time zone) RETURNS varchar AS $$
BEGIN
  RETURN (SELECT string_agg(rcode || '_' || cnt, ',' ORDER BY rcode = 100, cnt DESC, rcode)
    FROM (SELECT coalesce(rcode, 100) AS rcode, count(*) AS cnt FROM d_gr30
      WHERE idfiders = p_idfiders AND dr = p_dr::integer AND dt >= p_dt1 AND dt < p_dt2 AND (val IS NOT NULL OR rcode = 202)
      GROUP BY coalesce(rcode, 100)) t);
END;
$$ LANGUAGE plpgsql VOLATILE;

-- The same for the point's readings (d_autoread).
CREATE OR REPLACE FUNCTION rcode_au_stat(p_idfiders integer, p_dr varchar, p_dt1 timestamp with time zone, p_dt2 timestamp with time zone) RETURNS varchar AS $$
BEGIN
  RETURN (SELECT string_agg(rcode || '_' || cnt, ',' ORDER BY rcode = 100, cnt DESC, rcode)
    FROM (SELECT coalesce(rcode, 100) AS rcode, count(*) AS cnt FROM d_autoread
      WHERE idfiders = p_idfiders AND dr = p_dr::integer AND dt >= p_dt1 AND dt < p_dt2
      GROUP BY coalesce(rcode, 100)) t);
END;
$$ LANGUAGE plpgsql VOLATILE;

-- round(x, n) of a double precision value, as the views' queries write it (PostgreSQL rounds only
-- numeric values to n places).
CREATE OR REPLACE FUNCTION round(p_val double precision, p_places integer) RETURNS double precision AS $$
BEGIN
  RETURN round(p_val::numeric, p_places)::double precision;
END;
$$ LANGUAGE plpgsql IMMUTABLE;
