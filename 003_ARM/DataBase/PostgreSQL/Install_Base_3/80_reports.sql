-- Reports: the report tree shares the report and parameter groups (rs_vocab) and the stored
-- templates (rt_xls, bytes as hex text "0A-1B-...") of the administration.
CREATE OR REPLACE VIEW rep_vocab AS
SELECT voc_gid, voc_id, voc_txt, voc_param FROM rs_vocab;

CREATE OR REPLACE VIEW rep_xls AS
SELECT x_id, x_name, x_ext, decode(replace(x_bytes, '-', ''), 'hex') AS x_bytes FROM rt_xls;
