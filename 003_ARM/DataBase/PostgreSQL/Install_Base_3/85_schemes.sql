-- Mnemoschemes (ecScheme, 011): the hourly values of the metering points (ind 1..24) from their
-- 30-minute values.
CREATE OR REPLACE VIEW v_gr60 AS
SELECT idfiders, cast(dt AS date) AS dt, (ind + 1) / 2 AS ind, dr, h25, sum(val) AS val, sum(real_val) AS real_val, max(rcode) AS rcode
FROM d_gr30
GROUP BY idfiders, cast(dt AS date), (ind + 1) / 2, dr, h25;
