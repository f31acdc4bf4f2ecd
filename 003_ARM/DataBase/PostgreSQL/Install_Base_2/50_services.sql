-- Services (ecServicesManager, 018; the database command manager, 015 DBCommandsManager.cs).
-- The command managers at work: modType 1 services manager, 2 Requester, 3 mail server; modName
-- is the host (name and address); sector only where the managers work in sectors.
CREATE SEQUENCE CmdModule_ID;
CREATE TABLE t_CmdModule (
  modId integer NOT NULL PRIMARY KEY,
  modType integer NOT NULL,
  modName varchar(255),
  dtStart timestamp NOT NULL DEFAULT localtimestamp,
  info varchar(1000),
  sector integer
);

-- Commands to a manager (modRef) and their answers. cmdId: eCmdManager; cmdParam and res: text
-- or a zipped BinaryFormatter object in Base64; state 1 done, 2 failed; dtres when answered.
CREATE TABLE t_Command (
  modRef integer NOT NULL,
  dt timestamp NOT NULL,
  cmdId integer NOT NULL,
  cmdParam text,
  state integer,
  dtres timestamp,
  res text
);
CREATE INDEX i_command_mod ON t_Command (modRef, dt);
