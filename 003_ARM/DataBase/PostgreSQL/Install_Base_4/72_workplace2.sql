-- A user's name (web_users.un) is the login.
CREATE OR REPLACE FUNCTION web_users_un() RETURNS trigger AS $$
BEGIN
  NEW.un := NEW.login;
  RETURN NEW;
END;
$$ LANGUAGE plpgsql VOLATILE;
CREATE TRIGGER web_users_un BEFORE INSERT OR UPDATE ON web_users
  FOR EACH ROW EXECUTE FUNCTION web_users_un();
-- The workplace's tree of one resource (LoadArmTree2 with a resource type, as the bulk operations
-- show it): a metering point of the resource (t_fiders.etype, 0 counting as electricity, 1) stands
-- in the subtree of the node.
CREATE OR REPLACE FUNCTION subtreemeterexist(p_idnode integer, p_etype integer) RETURNS boolean AS $$
BEGIN
  RETURN EXISTS (SELECT 1 FROM t_conftree c JOIN t_fiders f ON f.idfiders = c.objref
    WHERE c.idnode IN (SELECT n.id FROM nodetree(p_idnode, 1) n) AND c.typedenom IN ('FIDER', 'LINK')
      AND coalesce(nullif(f.etype, 0), 1) = p_etype);
END;
$$ LANGUAGE plpgsql VOLATILE;
