/*
 * Static helpers behind the scheme view: they build the group, scheme and element tree from
 * SchemeDataModule, map between node types and tree image indexes, and turn the selected scheme
 * into DrawLabel controls. Each node's image index doubles as its type (0 group, 4 scheme, 8
 * element) and its Name carries the database id. Because of this, most helpers find the current
 * scheme through GetCurrentSNode from the tree's selection. Editing actions open editor forms and
 * then rebuild the whole tree with CreateTree, which restores the selection by image index and
 * name. The remaining methods translate element types to colors, parameter names and vocabularies,
 * and parse data entries shown in list controls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Drawing;
using System.Media;
using System.Windows.Forms;
using ARM.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    internal class Funcs
    {
        /// <summary>
        /// Maps a zoom index to a scale factor: 0 gives 0.5, 1 gives 1, 2 gives 2 and 3 gives 4.
        /// Any other index gives 1.
        /// </summary>
        public static float GetScale(int indx)
        {
            float scale = 1;
            switch (indx)
            {
                case 0: scale = 0.5F; break;
                case 1: scale = 1F; break;
                case 2: scale = 2F; break;
                case 3: scale = 4F; break;
            }
            return scale;
        }

        /// <summary>
        /// Rebuilds the picture for the scheme selected in tv, or for the scheme that owns a
        /// selected element. With neither selected, the panel is left holding only the empty box.
        /// Element coordinates are stored unscaled: a Rect at X=100 with width 30 at scale 2 gives
        /// a label at X=200 with width 60, and the font size is scaled the same way.
        /// </summary>
        public static void ReDraw(Schemes schemeForm, TreeView tv, Panel panel, PictureBox box, float scale)
        {
            TreeNode selectedElem;
            TreeNode scheme = GetCurrentSNode(tv, out selectedElem);
            panel.Controls.Clear();
            // Disposing a control removes it from box.Controls, so the loop walks a copy.
            // Disposing each DrawLabel also stops its alarm, and the caption labels it placed in
            // the box are disposed along with the rest.
            foreach (Control cntr in new List<Control>(box.Controls.Cast<Control>()))
            {
                cntr.Dispose();
            }
            box.Controls.Clear();
            panel.Controls.Add(box); //устанавливаем панельку, по размеру этого винформа, на него рисуем label-ки с данными
            if (scheme != null)
            {
                foreach (TreeNode node in scheme.Nodes)
                {
                    var elem = (DrawElement) node.Tag;
                    elem.Refresh();
                    var l = new DrawLabel {Scheme = schemeForm};
                    l.Font = new Font(Config.Instance.datasFontName, Config.Instance.datasFontSize * scale);

                    l.Location = new Point((int)(elem.Rect.X * scale), (int)(elem.Rect.Y * scale));
                    l.Size = new Size((int)(elem.Rect.Width * scale), (int)(elem.Rect.Height * scale));
                    // The hint list becomes the label's Tag, which DrawLabel.OnPaint splits into
                    // text, tooltip and captions.
                    l.Tag = elem.Hint;
                    l.DrawElement = elem;
                    l.BackColor = StateToColor(elem.State, elem.Color);
                    if (node == selectedElem)
                    {
                        l.Selected = true;
                    }
                    box.Controls.Add(l);
                }
                if (Config.Instance.useLastDate) //рисуем последнюю дату обновления
                {
                    // This label has no DrawElement, so its paints never start an alarm.
                    var lastDate = new DrawLabel {Dock = DockStyle.Bottom, Text = "Время обновления - " + DateTime.Now};
                    panel.Controls.Add(lastDate);
                }
                if (Config.Instance.useUpdateSignal)
                {
                    // Console.Beep sounds 1000 Hz for 1000 ms on every redraw that shows a scheme.
                    Console.Beep(1000, 1000);
                }
            }
        }

        /// <summary>
        /// Normal and UserColored keep the element's own color, while Off, Limit1 and Maximum use
        /// the configured state colors. All of these get the configured alpha. Any other state
        /// yields Color.Empty.
        /// </summary>
        private static Color StateToColor(ElemState state, Color defaultColor)
        {
            switch (state)
            {
                case ElemState.Normal:
                case ElemState.UserColored:
                {
                    return Color.FromArgb(Config.Instance.elemAlpha, defaultColor);
                }
                case ElemState.Off:
                {
                    return Color.FromArgb(Config.Instance.elemAlpha, Config.Instance.state0Color);
                }
                case ElemState.Limit1:
                {
                    return Color.FromArgb(Config.Instance.elemAlpha, Config.Instance.stateLimit1Color);
                }
                case ElemState.Maximum:
                {
                    return Color.FromArgb(Config.Instance.elemAlpha, Config.Instance.stateMaximumColor);
                }
                default:
                {
                    return Color.Empty;
                }
            }
        }

        /// <summary>
        /// Returns the Name, that is the scheme id, of the current scheme, or an empty string when
        /// no scheme or element is selected.
        /// </summary>
        public static string GetCurrentSid(TreeView tv)
        {
            TreeNode selectedElem;
            TreeNode scheme = GetCurrentSNode(tv, out selectedElem);

            if (scheme != null)
                return scheme.Name;
            return "";
        }

        /// <summary>
        /// Resolves the selection to its scheme node. A scheme returns itself; an element returns
        /// its parent and is also passed out as selectedElem. Groups, unknown nodes and no
        /// selection return null, with selectedElem left null.
        /// </summary>
        public static TreeNode GetCurrentSNode(TreeView tv, out TreeNode selectedElem)
        {
            TreeNode selectedNode = tv.SelectedNode;
            selectedElem = null;

            if (selectedNode != null)
            {
                if (ImageIndex2NodeType(selectedNode.ImageIndex) == NodeType.ntScheme)
                {
                    return selectedNode;
                }
                if (ImageIndex2NodeType(selectedNode.ImageIndex) == NodeType.ntElem)
                {
                    selectedElem = selectedNode;
                    return selectedNode.Parent;
                }
            }

            return null;
        }

        /// <summary>
        /// When nothing is selected but selImIndx is not -1, a detached node with that image index
        /// and name serves only as the pattern GetSelected looks for after the rebuild. The tree is
        /// then rebuilt from the root groups (gid -1).
        /// </summary>
        public static void CreateTree(TreeView tv, int selImIndx, string selName)
        {
            TreeNode selected = tv.SelectedNode;
            if (selected == null && selImIndx != -1)
            {
                selected = new TreeNode();
                selected.Name = selName;
                selected.ImageIndex = selImIndx;
            }

            tv.Nodes.Clear();
            CreateGroupInTree(tv.Nodes, -1);
            tv.SelectedNode = GetSelected(tv.Nodes, selected);
        }

        /// <summary>
        /// Depth-first search for the first node whose image index and Name both match. Names are
        /// ids from separate tables for groups, schemes and elements, so the image index keeps, for
        /// example, group 5 apart from scheme 5. Returns null when either argument is null or
        /// nothing matches.
        /// </summary>
        public static TreeNode GetSelected(TreeNodeCollection nodes, TreeNode selected)
        {
            if ((selected != null) && nodes != null)
            {
                foreach (TreeNode node in nodes)
                {
                    if ((node.ImageIndex == selected.ImageIndex) && (node.Name == selected.Name))
                    {
                        return node;
                    }
                    TreeNode n = GetSelected(node.Nodes, selected);
                    if (n != null)
                    {
                        return n;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Image indexes 0, 4 and 8 encode node types, and ImageIndex2NodeType must stay the
        /// inverse of this mapping. Other values map to -1 here and to ntUnknown there.
        /// </summary>
        public static int NodeType2ImageIndex(NodeType type)
        {
            switch (type)
            {
                case NodeType.ntGroup: return 0;
                case NodeType.ntScheme: return 4;
                case NodeType.ntElem: return 8;
            }
            return -1;
        }

        public static NodeType ImageIndex2NodeType(int indx)
        {
            switch (indx)
            {
                case 0: return NodeType.ntGroup;
                case 4: return NodeType.ntScheme;
                case 8: return NodeType.ntElem;
            }
            return NodeType.ntUnknown;
        }

        /// <summary>
        /// Recursively adds the child groups of gid, each with Name set to the id string and Tag to
        /// the parsed int id. Within a group, its subgroups are added before its schemes. Each
        /// scheme node's Tag is its image name, and it holds one element node per row, tagged with
        /// a DrawElement built from that row.
        /// </summary>
        public static void CreateGroupInTree(TreeNodeCollection nodes, int gid)
        {
            DataTable dt = SchemeDataModule.GetGroupGroups(gid);
            if (dt != null)
            {
                foreach (DataRow group in dt.Rows)
                {
                    var cGroup = new TreeNode {ImageIndex = NodeType2ImageIndex(NodeType.ntGroup), SelectedImageIndex = NodeType2ImageIndex(NodeType.ntGroup)};
                    cGroup.Text = group["gr_name"].ToString();
                    cGroup.Name = group["gr_id"].ToString();
                    cGroup.Tag = int.Parse(group["gr_id"].ToString());
                    nodes.Add(cGroup);
                    CreateGroupInTree(cGroup.Nodes, (int)cGroup.Tag);
                    DataTable schemes = SchemeDataModule.GetGroupSchemes(cGroup.Name);
                    if (schemes != null)
                    {
                        foreach (DataRow scheme in schemes.Rows)
                        {
                            var cScheme = new TreeNode {ImageIndex = NodeType2ImageIndex(NodeType.ntScheme), SelectedImageIndex = NodeType2ImageIndex(NodeType.ntScheme)};
                            cScheme.Text = scheme["s_name"].ToString();
                            cScheme.Name = scheme["s_id"].ToString();
                            cScheme.Tag = scheme["s_imgname"].ToString();
                            cGroup.Nodes.Add(cScheme);
                            foreach (DataRow elm in SchemeDataModule.GetSchemeElements(cScheme.Name).Rows)
                            {
                                var ne = new TreeNode {ImageIndex = NodeType2ImageIndex(NodeType.ntElem), SelectedImageIndex = NodeType2ImageIndex(NodeType.ntElem)};
                                ne.Text = SchemeDataModule.GetElemName(int.Parse(elm["el_type"].ToString()), elm["el_realid"].ToString());
                                ne.Name = elm["el_id"].ToString();
                                ne.Tag = new DrawElement(elm);
                                cScheme.Nodes.Add(ne);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the scheme's element nodes with fresh ones from the database; the old
        /// DrawElement tags are dropped together with their nodes.
        /// </summary>
        public static void RefreshSelectedScheme(TreeNode schemeNode)
        {
            schemeNode.Nodes.Clear();
            foreach (DataRow elm in SchemeDataModule.GetSchemeElements(schemeNode.Name).Rows)
            {
                var ne = new TreeNode { ImageIndex = NodeType2ImageIndex(NodeType.ntElem), SelectedImageIndex = NodeType2ImageIndex(NodeType.ntElem)};
                ne.Text = SchemeDataModule.GetElemName(int.Parse(elm["el_type"].ToString()), elm["el_realid"].ToString());
                ne.Name = elm["el_id"].ToString();
                ne.Tag = new DrawElement(elm);
                schemeNode.Nodes.Add(ne);
            }
        }

        public static void DoAction(IWin32Window window, TreeView tv, byte action)
        {
            DoAction(window, tv, action, false);
        }

        /// <summary>
        /// Action 1 creates, 2 edits and 3 deletes, depending on the selected node's type. When the
        /// type is ntUnknown only action 1 proceeds, opening a GroupEditor with parent "-1". For
        /// create on a group, thisLevel picks a GroupEditor instead of a SchemeEditor, and creating
        /// from a scheme opens a SchemeEditor for its parent group. Elements have no create form,
        /// and other action values open nothing.
        /// </summary>
        public static void DoAction(IWin32Window window, TreeView tv, byte action, bool thisLevel)
        {
            Form form = null;
            TreeNode selectedNode = tv.SelectedNode;
            var type = (NodeType)(selectedNode != null ? (int)ImageIndex2NodeType(selectedNode.ImageIndex) : -1);
            if ((type == NodeType.ntUnknown) && (action != 1)) { return; }
            switch (action)
            {
                case 1:
                    if ((type == NodeType.ntUnknown))  { form = new GroupEditor("-1", ""); }
                    if ((type == NodeType.ntGroup) & thisLevel) { form = new GroupEditor(selectedNode.Name, selectedNode.Text); }
                    if ((type == NodeType.ntGroup) & (!thisLevel)) { form = new SchemeEditor(selectedNode.Name, selectedNode.Text); }
                    if ((type == NodeType.ntScheme)) { form = new SchemeEditor(selectedNode.Parent.Name, selectedNode.Parent.Text); }
                    break;
                case 2:
                    if (type == NodeType.ntGroup) { form = new GroupEditor(int.Parse(selectedNode.Name), selectedNode.Parent != null ? selectedNode.Parent.Name : "-1", selectedNode.Text); }
                    if ((type == NodeType.ntScheme)) { form = new SchemeEditor(selectedNode.Name); }
                    if ((type == NodeType.ntElem)) { form = new ElemEditor(selectedNode.Name); }
                    break;
                case 3:
                    if (MessageBox.Show(window, @"Вы действительно хотите удалить  <" + selectedNode.Text + @">?", @"Удаление элемента дерева",
                                      MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                    {
                        // A group's node is removed only when DeleteGroup reports success;
                        // otherwise the user is told and the node stays. Schemes and elements are
                        // deleted without checking the result, and then their node is removed from
                        // the tree.
                        if ((type == NodeType.ntGroup) && (!SchemeDataModule.DeleteGroup(selectedNode.Name))) { MessageBox.Show(@"Не удалось удалить группу (если группа имеет подгруппы - удалите сперва их).", @"Удаление элемента дерева"); }
                        else
                        {
                            if ((type == NodeType.ntScheme)) { SchemeDataModule.DeleteScheme(selectedNode.Name); }
                            if ((type == NodeType.ntElem)) { SchemeDataModule.DeleteElement(selectedNode.Name); }

                            selectedNode.Remove();
                        }
                    }
                    break;
            }
            // Only a dialog confirmed with OK triggers a rebuild; deletion opens no form and edits
            // the tree directly. A Tag set by the form is copied into the selected node's Name
            // before CreateTree runs, so the rebuilt tree reselects the node with that name and
            // the old node's image index.
            if ((form != null) && (form.ShowDialog() == DialogResult.OK))
            {
                if ((form.Tag != null) && (selectedNode != null)) { selectedNode.Name = form.Tag.ToString(); }
                CreateTree(tv, -1, string.Empty);
            }
        }

        /// <summary>
        /// A scheme or element must be selected in tv, because the new node is added under the
        /// result of GetCurrentSNode. Selection points are converted back to unscaled coordinates:
        /// at scale 2, (200,100) becomes (100,50). Rect's size is end minus start, so selectEnd is
        /// expected below and to the right of selectStart. Always returns true.
        /// </summary>
        public static bool NewElem(TreeView tv, ElmType type, int realid, System.Collections.ArrayList datas, System.Collections.ArrayList hdirect, System.Collections.ArrayList captions, Point selectStart, Point selectEnd, float scale)
        {
            TreeNode selectedElem;
            var scheme = GetCurrentSNode(tv, out selectedElem);
            selectStart = new Point((int)(selectStart.X / scale), (int)(selectStart.Y / scale));
            selectEnd = new Point((int)(selectEnd.X / scale), (int)(selectEnd.Y / scale));

            // The database row and its data entries are written first, and the returned id is used
            // as both the DrawElement id and the node Name.
            var elemId = SchemeDataModule.InsertElement(GetCurrentSid(tv), realid, (int)type, selectStart.X, selectEnd.X, selectStart.Y, selectEnd.Y);
            SchemeDataModule.InsertDatas(elemId, hdirect, captions, datas);

            DrawElement dEl = new DrawElement();
            dEl.Id = elemId;
            dEl.RealId = realid;
            dEl.Rect = new Rectangle(selectStart, new Size(selectEnd.X - selectStart.X, selectEnd.Y - selectStart.Y));
            dEl.Mode = type;
            // The new element gets its type's default color and a state computed from the hint
            // list the database returns for it.
            dEl.Color = Type2Color(type);
            dEl.Hint = SchemeDataModule.GetElemData(elemId, realid);
            dEl.State = GetState(dEl.Hint);

            TreeNode ne = new TreeNode();
            ne.Name = elemId.ToString();
            ne.Text = SchemeDataModule.GetElemName((int)type, realid.ToString());
            ne.Tag = dEl;
            ne.ImageIndex = 8;
            ne.SelectedImageIndex = 8;
            scheme.Nodes.Add(ne);
            return true;
        }

        /// <summary>
        /// Reads every third item, starting at index 2, as an ElemState and returns the largest by
        /// enum value. Null or empty lists give Normal. The list is expected in the same triples
        /// that DrawLabel.OnPaint reads.
        /// </summary>
        public static ElemState GetState(System.Collections.ArrayList datas)
        {
            var aState = ElemState.Normal;
            if (datas != null)
            {
                for (int i = 0; i < datas.Count; i += 3)
                {
                    if ((ElemState)datas[i + 2] > aState)
                    {
                        aState = (ElemState)datas[i + 2];
                    }
                }
            }
            return aState;
        }

        /// <summary>
        /// Fills the combo box with "[idParam] val" entries, the bracketed form that GetDatasIds
        /// parses back.
        /// </summary>
        public static void GetDatas(ElmType type, KryptonComboBox lb)
        {
            lb.Items.Clear();
            foreach (DataRow elm in SchemeDataModule.GetDatas(type).Rows)
            {
                lb.Items.Add("[" + elm["idParam"] + "] " + elm["val"]);
            }
        }

        /// <summary>
        /// Each item's text must contain an id in brackets. Splitting "[12] name" on '[' and ']'
        /// gives "", "12" and " name", so index 1 is the id. A "-" id becomes "-1", and the ids
        /// come back as strings in list order.
        /// </summary>
        public static System.Collections.ArrayList GetDatasIds(KryptonListBox lb)
        {
            var par = new object[lb.Items.Count];
            lb.Items.CopyTo(par, 0);
            System.Collections.ArrayList datas = new System.Collections.ArrayList();
            foreach (var s in par)
            {
                string s1 = s.ToString().Split(new[] { '[', ']' })[1];
                datas.Add("-".Equals(s1) ? "-1" : s1);
            }
            return datas;
        }

        /// <summary>
        /// etNone and unsupported types both return a plain Vocab, and unsupported types show an
        /// error dialog first.
        /// </summary>
        public static Vocab ElmType2Vocab(ElmType type)
        {
            var v = new Vocab();
            switch (type)
            {
                case ElmType.etMeter:
                {
                    v = new VocSchet(true);
                    break;
                }
                case ElmType.etSwitch:
                {
                    v = new VocSwitch(false, true);
                    break;
                }
                case ElmType.etFider:
                {
                    v = new VocFider(true, 1);
                    break;
                }
                case ElmType.etGroup:
                {
                    v = new VocGroups();
                    break;
                }
                case ElmType.etNone:
                {
                    break;
                }
                default:
                {
                    new ErrForm("Ошбика при создании нового элемента", "Указан не поддерживаемый тип элемента", "").ShowDialog();
                    break;
                }
            }
            return v;
        }

        /// <summary>
        /// Codes "1" to "4" map to A+, A-, R+ and R-. Anything else, including null, gives "?".
        /// </summary>
        public static string Dr2Str(string dr)
        {
            string s = "?";
            switch (dr)
            {
                case "1": s = "A+"; break;
                case "2": s = "A-"; break;
                case "3": s = "R+"; break;
                case "4": s = "R-"; break;
            }
            return s;
        }

        /// <summary>
        /// Meter, invertor and measurer share meterColor. etNone and unlisted types are
        /// transparent.
        /// </summary>
        public static System.Drawing.Color Type2Color(ElmType type)
        {
            switch (type)
            {
                case ElmType.etNone:
                {
                    return Color.Transparent;
                }
                case ElmType.etMeter:
                case ElmType.etInvertor:
                case ElmType.etMeasurer:
                {
                    return Config.Instance.meterColor;
                }
                case ElmType.etSwitch:
                {
                    return Config.Instance.switchColor;
                }
                case ElmType.etFider:
                {
                    return Config.Instance.fiderColor;
                }
                case ElmType.etGroup:
                {
                    return Config.Instance.groupColor;
                }
                default:
                {
                    return Color.Transparent;
                }
            }
        }

        /// <summary>
        /// Returns the parameter name for each listed type and an empty string for any other.
        /// </summary>
        public static string Type2ParamName(ElmType type)
        {
            switch (type)
            {
                case ElmType.etMeter: return @"DATATYPE_METER";
                case ElmType.etFider: return @"DATATYPE_FIDER";
                case ElmType.etSwitch: return @"DATATYPE_SWITCH";
                case ElmType.etGroup: return @"DATATYPE_GROUP";
                case ElmType.etInvertor: return @"DATATYPE_INVERTOR";
                case ElmType.etMeasurer: return @"DATATYPE_MEASURER";
                default: return string.Empty;
            }
        }
    }
}
