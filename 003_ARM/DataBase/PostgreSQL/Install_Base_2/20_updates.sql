-- Program updates (aldaRo, 013; the programs' Updater, 005).
-- The etalon: each program file by its path below the program folder, with the SHA-1 of its
-- current version; update_mode 0 = only replace a file the client has, 1 = also add it.
CREATE TABLE t_update (
  path varchar(500) NOT NULL PRIMARY KEY,
  sha1 varchar(40) NOT NULL,
  update_mode integer NOT NULL DEFAULT 0
);

-- Requests to aldaRo and its answers. u_type: 0 a changed program file, 1 a folder listing
-- (JSON), 2 one file, 3 a file put by the client. u_mode: 0 asked, 1 answered, 10 taken by the
-- client, -1 refused. u_text: the file as hex bytes (zipped), or the JSON.
CREATE TABLE t_update_b (
  u_id integer NOT NULL,
  u_path varchar(500) NOT NULL,
  u_mode integer NOT NULL DEFAULT 0,
  u_type integer NOT NULL DEFAULT 0,
  u_text text,
  u_date timestamp NOT NULL DEFAULT localtimestamp
);
CREATE INDEX i_update_b_id ON t_update_b (u_id, u_path);
