-- Language of the database texts: uk (BaseUpdate and the language menu run it as one command).
UPDATE t_sysparam SET val = 'uk' WHERE paramname = 'DB_LANG';
UPDATE web_groups SET name = 'Administratory' WHERE id = 1;
UPDATE web_users SET fio = 'Administrator' WHERE id = 1 AND login = 'ec';
UPDATE t_sysparam SET paramdescr = 'Taryf ' || val WHERE paramname = 'TARIF_NAME';
