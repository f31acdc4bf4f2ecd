-- The programs work as the role ec: rights on everything in schema public, also on what later
-- updates create.
GRANT ALL ON ALL TABLES IN SCHEMA public TO ec;
GRANT ALL ON ALL SEQUENCES IN SCHEMA public TO ec;
GRANT EXECUTE ON ALL FUNCTIONS IN SCHEMA public TO ec;
 ALTER DEFAULT PRIVILEGES IN SCHEMA public GRANT ALL ON TABLES TO ec;
 ALTER DEFAULT PRIVILEGES IN SCHEMA public GRANT ALL ON SEQUENCES TO ec;
 ALTER DEFAULT PRIVILEGES IN SCHEMA public GRANT EXECUTE ON FUNCTIONS TO ec;
-- ec owns the tables (and so their indexes), as the maintenance (calriVex) vacuums, analyses and
-- reindexes them.
DO $$ DECLARE t record; BEGIN FOR t IN SELECT tablename FROM pg_tables WHERE schemaname = 'public' LOOP EXECUTE format('ALTER TABLE %I OWNER TO ec', t.tablename); END LOOP; END $$;
