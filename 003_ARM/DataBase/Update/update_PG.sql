-- Updates of the database after the install scripts (DB_VERSION 5.3.0). BaseUpdate starts at the
-- first section whose version is at or above DB_VERSION and commits at each section: a section
-- [VERSION x] holds the changes of a database at version x and ends by setting the next version.
-- Each statement starts at the beginning of a line; --[MES] lines are shown as progress.
-- [VERSION 5.3.0]
--[MES] System parameter SCRIPT_DEEP (days a script recalculation looks back)
INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) SELECT 6, 0, 'SCRIPT_DEEP', '15', 'Days a script recalculation looks back' WHERE NOT EXISTS (SELECT 1 FROM t_sysparam WHERE paramname = 'SCRIPT_DEEP');
UPDATE t_sysparam SET val = '5.3.1' WHERE paramname = 'DB_VERSION';
-- [VERSION 5.3.1]
--[MES] System log: index by session
CREATE INDEX IF NOT EXISTS idx_d_log_idsession ON d_log (idsession);
UPDATE t_sysparam SET val = '5.3.2' WHERE paramname = 'DB_VERSION';
