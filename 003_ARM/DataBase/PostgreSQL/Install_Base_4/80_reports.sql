-- Reports: the functions the report parameters' queries call. p_fiders is a list of point ids
-- ("1, 2"), the period is [p_dtbeg, p_dtend); a 30-minute value (d_gr30, ind 1..48) belongs to
-- the moment dt (its day) + (ind - 1) * 30 minutes.

-- The energy of the points per day by direction (A+, A-, R+, R-), rownum 'auto' numbered by the report.
CREATE OR REPLACE FUNCTION frep_energy_day(p_fiders varchar, p_dtbeg timestamp, p_dtend timestamp)
  RETURNS TABLE (rownum varchar, idfiders integer, namefider varchar, dt date, ap double precision, am double precision, rp double precision, rm double precision) AS $$
#variable_conflict use_column
BEGIN
  RETURN QUERY SELECT cast('auto' AS varchar), f.idfiders, f.namefider, cast(g.dt AS date),
      sum(CASE WHEN g.dr = 1 THEN g.val END), sum(CASE WHEN g.dr = 2 THEN g.val END),
      sum(CASE WHEN g.dr = 3 THEN g.val END), sum(CASE WHEN g.dr = 4 THEN g.val END)
    FROM d_gr30 g JOIN t_fiders f ON f.idfiders = g.idfiders
    WHERE g.idfiders = ANY (string_to_array(replace(p_fiders, ' ', ''), ',')::integer[])
      AND cast(g.dt AS date) + (g.ind - 1) * interval '30 minutes' >= p_dtbeg AND cast(g.dt AS date) + (g.ind - 1) * interval '30 minutes' < p_dtend
    GROUP BY f.idfiders, f.namefider, cast(g.dt AS date)
    ORDER BY f.namefider, cast(g.dt AS date);
END;
$$ LANGUAGE plpgsql VOLATILE;

-- The readings (d_autoread, direction A+, all tariff zones) of the points at the start and at the
-- end of the period, and their difference.
CREATE OR REPLACE FUNCTION frep_readings(p_fiders varchar, p_dtbeg timestamp, p_dtend timestamp)
  RETURNS TABLE (rownum varchar, idfiders integer, namefider varchar, dt_beg date, val_beg double precision, dt_end date, val_end double precision, diff double precision) AS $$
#variable_conflict use_column
BEGIN
  RETURN QUERY SELECT cast('auto' AS varchar), f.idfiders, f.namefider, b.dt, b.v, e.dt, e.v, e.v - b.v
    FROM t_fiders f
      LEFT JOIN LATERAL (SELECT cast(a.dt AS date) AS dt, coalesce(a.zn1, 0) + coalesce(a.zn2, 0) + coalesce(a.zn3, 0) + coalesce(a.zn4, 0) AS v FROM d_autoread a
        WHERE a.idfiders = f.idfiders AND a.dr = 1 AND cast(a.dt AS date) = cast(p_dtbeg AS date)) b ON true
      LEFT JOIN LATERAL (SELECT cast(a.dt AS date) AS dt, coalesce(a.zn1, 0) + coalesce(a.zn2, 0) + coalesce(a.zn3, 0) + coalesce(a.zn4, 0) AS v FROM d_autoread a
        WHERE a.idfiders = f.idfiders AND a.dr = 1 AND cast(a.dt AS date) = cast(p_dtend AS date)) e ON true
    WHERE f.idfiders = ANY (string_to_array(replace(p_fiders, ' ', ''), ',')::integer[])
    ORDER BY f.namefider;
END;
$$ LANGUAGE plpgsql VOLATILE;

-- The period of the report for its heading: "dd.mm.yyyy - dd.mm.yyyy" (the last day it covers).
CREATE OR REPLACE FUNCTION frep_period(p_dtbeg timestamp, p_dtend timestamp)
  RETURNS TABLE (period varchar, dt_from timestamp, dt_to timestamp) AS $$
BEGIN
  RETURN QUERY SELECT cast(to_char(p_dtbeg, 'DD.MM.YYYY') || ' - ' || to_char(p_dtend - interval '1 second', 'DD.MM.YYYY') AS varchar), p_dtbeg, p_dtend;
END;
$$ LANGUAGE plpgsql VOLATILE;
