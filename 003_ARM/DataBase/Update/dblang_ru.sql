-- Language of the database texts: ru (BaseUpdate and the language menu run it as one command).
UPDATE t_sysparam SET val = 'ru' WHERE paramname = 'DB_LANG';
UPDATE web_groups SET name = 'Administratory' WHERE id = 1;
UPDATE web_users SET fio = 'Administrator' WHERE id = 1 AND login = 'ec';
UPDATE t_sysparam SET paramdescr = 'Tarif ' || val WHERE paramname = 'TARIF_NAME';
