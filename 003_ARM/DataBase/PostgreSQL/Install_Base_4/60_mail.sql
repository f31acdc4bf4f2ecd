-- Mail (Conf's Mailer window, the feeder summary): the folders of the tree of tasks above a task.

-- The names of the tree nodes above a task (t_mailertree.objref), from the top, joined by ' / '
-- (mode 0; any other mode ends with the task's own node).
CREATE OR REPLACE FUNCTION getmaketpath(p_idtask integer, p_mode integer) RETURNS varchar AS $$
DECLARE
  v_node integer;
BEGIN
  SELECT min(idnode) INTO v_node FROM t_mailertree WHERE objref = p_idtask;
  RETURN (WITH RECURSIVE up(idnode, parentref, namenode, lvl) AS (
      SELECT m.idnode, m.parentref, m.namenode, 0 FROM t_mailertree m WHERE m.idnode = v_node
      UNION ALL SELECT m.idnode, m.parentref, m.namenode, u.lvl + 1 FROM t_mailertree m JOIN up u ON m.idnode = u.parentref)
    SELECT string_agg(namenode, ' / ' ORDER BY lvl DESC) FROM up WHERE p_mode <> 0 OR lvl > 0);
END;
$$ LANGUAGE plpgsql VOLATILE;
