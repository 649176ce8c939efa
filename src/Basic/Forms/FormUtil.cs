/*
 * Coordinate conversion, window positioning, control-tree search and cleanup helpers for WinForms
 * controls. Conversions, FindChild and FindUnderlying use Invoke to run on the control's UI thread
 * when called from another thread, and still return their result to the caller synchronously.
 * Point mapping between two controls always passes through screen coordinates, which is how
 * FindChild and FindUnderlying carry a point down nested controls and across separate windows. The
 * tree searches recurse through Controls, and when a Form has no child controls they search its
 * MdiChildren instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms {
    /// <summary>
    /// Static utility class for forms
    /// </summary>
    public static class FormUtil {
        /// <summary>
        /// Invoke runs the delegate on source's UI thread and waits for it to finish, so
        /// screenPoint holds the converted value by the time it is returned.
        /// </summary>
        public static Point PointToScreen(Point p, Control source) {
            if (source.InvokeRequired) {
                Point screenPoint = Point.Empty;
                source.Invoke(new MethodInvoker(() => {
                    screenPoint = source.PointToScreen(p);
                }));
                return screenPoint;
            }
            else {
                return source.PointToScreen(p);
            }
        }

        /// <summary>
        /// Converts a screen point into client's coordinates, marshalling onto client's UI thread
        /// in the same way as PointToScreen.
        /// </summary>
        public static Point PointToClient(Point p, Control client) {
            if (client.InvokeRequired) {
                Point clientPoint = Point.Empty;
                client.Invoke(new MethodInvoker(() => {
                    clientPoint = client.PointToClient(p);
                }));
                return clientPoint;
            }
            else {
                return client.PointToClient(p);
            }
        }

        /// <summary>
        /// Maps a point from source's client space to target's client space by way of the screen;
        /// e.g. with source at screen (100,50) and target at (300,20), the point (10,10) becomes
        /// (110,60) on screen and then (-190,40) in target.
        /// </summary>
        public static Point PointToClient(Point p, Control source, Control target) {
            Point sp = PointToScreen(p, source);
            return PointToClient(sp, target);
        }

        /// <summary>
        /// Only the location is translated; the width and height are copied unchanged.
        /// </summary>
        public static Rectangle PointToClient(Rectangle rect, Control source, Control target) {
            Point p = PointToClient(PointToScreen(rect.Location, source), target);
            return new Rectangle(p.X, p.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// Adds each control's Location while walking up the Parent links until parent is reached,
        /// so pt ends up relative to parent; e.g. a child at (5,5) inside a panel at (10,20) inside
        /// parent maps (1,1) to (16,26).
        /// </summary>
        public static Point PointToParent(Point pt, Control child, Control parent) {
            while (child != null && !Equals(child, parent)) {
                pt += (Size) child.Location;
                child = child.Parent;
            }

            // Reaching null means parent is not an ancestor of child, or child was null; the error
            // is logged and Point.Empty is returned instead of a partial sum.
            if (child == null) {
                JLog.Error = "child has no such parent";
                pt = Point.Empty;
            }

            return pt;
        }

        /// <summary>
        /// Centers form on its owner's bounds; with no owner the form's own current bounds are
        /// used, so the form stays centered on where it already was.
        /// </summary>
        public static void CenterToOwner(Form form) {
            Form owner = (form.Owner != null ? form.Owner : form);
            Rectangle bounds = owner.Bounds;
            int popupX = bounds.X + (bounds.Width / 2);
            int popupY = bounds.Y + (bounds.Height / 2);
            form.Location = new Point(popupX - (form.Width / 2), popupY - (form.Height / 2));
        }

        /// <summary>
        /// Puts the form's center on the current mouse position in screen coordinates, with no
        /// clamping to any screen edge.
        /// </summary>
        public static void CenterToCursor(Form form) {
            Point p = System.Windows.Forms.Control.MousePosition;
            form.Location = new Point(p.X - (form.Width / 2), p.Y - (form.Height / 2));
        }

        /// <summary>
        /// newCtrl always takes oldCtrl's bounds; it takes oldCtrl's place and z-order slot only
        /// when oldCtrl has a parent and the two are different controls.
        /// </summary>
        public static void Replace(Control oldCtrl, Control newCtrl) {
            newCtrl.Bounds = oldCtrl.Bounds;
            Control parent = oldCtrl.Parent;
            if (parent != null && !Equals(oldCtrl, newCtrl)) {
                // Layout is suspended so the parent lays out once, after the whole swap.
                parent.SuspendLayout();
                // The index is read before Add, which appends newCtrl at the end; SetChildIndex
                // moves newCtrl into that slot and pushes oldCtrl one place back, so Remove leaves
                // newCtrl exactly at the old index.
                int index = parent.Controls.GetChildIndex(oldCtrl, true);
                parent.Controls.Add(newCtrl);
                parent.Controls.SetChildIndex(newCtrl, index);
                parent.Controls.Remove(oldCtrl);
                parent.ResumeLayout();
            }
        }

        /// <summary>
        /// position is in parent's client coordinates; the method descends through GetChildAtPoint,
        /// converting the point into each hit child's coordinates, and returns the deepest control
        /// hit, parent itself when no child is hit, and null only for a null parent.
        /// </summary>
        public static Control FindTopmostChild(Control parent, Point position) {
            Control result = null;
            if (parent != null) {
                result = parent.GetChildAtPoint(position);
                if (result == null) return parent;
                return FindTopmostChild(result, PointToClient(position, parent, result));
            }

            return result;
        }

        /// <summary>
        /// Climbs Parent links, then Owner links, then MdiParent links, and repeats until a whole
        /// pass moves nowhere, because an owner or MDI parent can itself be nested or owned;
        /// returns the final control as a Form, or null if it is not a Form.
        /// </summary>
        public static Form GetTopOwner(Control ctrl) {
            if (ctrl == null) return null;
            Control ownr = ctrl;
            bool moved;
            do {
                moved = false;
                while (ownr.Parent != null) {
                    ownr = ownr.Parent;
                    moved = true;
                }
                if (ownr is Form) {
                    while ((ownr as Form).Owner != null) {
                        ownr = (ownr as Form).Owner;
                        moved = true;
                    }
                }

                if (ownr is Form) {
                    while ((ownr as Form).MdiParent != null) {
                        ownr = (ownr as Form).MdiParent;
                        moved = true;
                    }
                }
            } while (moved);
            return ownr as Form;
        }

        /// <summary>
        /// Starts from the context menu's SourceControl when the item belongs to a context menu,
        /// otherwise from the form that holds its main menu.
        /// </summary>
        public static Form GetTopOwner(Menu menuItem) {
            if (menuItem.GetContextMenu() != null) {
                return GetTopOwner(menuItem.GetContextMenu().SourceControl);
            }
            else {
                return GetTopOwner(menuItem.GetMainMenu().GetForm());
            }
        }

        /// <summary>
        /// Returns baseForm followed by its owned forms and MDI children, collected recursively;
        /// with a null baseForm the search starts from the top owner of the active form, and null
        /// is returned when there is none.
        /// </summary>
        public static Form[] GetAllForms(Form baseForm) {
            if (baseForm == null) {
                baseForm = GetTopOwner(Form.ActiveForm);
            }

            if (baseForm == null) {
                return null;
            }

            List<Form> forms = new List<Form>();
            forms.Add(baseForm);

            Form[] owned = baseForm.OwnedForms;
            if (!Utils.IsNullOrEmpty(owned)) {
                foreach (Form f in owned) {
                    // The Contains checks stop a form that can be reached both as an owned form
                    // and as an MDI child from being added twice.
                    if (!forms.Contains(f)) {
                        Form[] osub = GetAllForms(f);
                        foreach (Form f2 in osub) {
                            if (!forms.Contains(f2)) {
                                forms.Add(f2);
                            }
                        }
                    }
                }
            }

            Form[] mdi = baseForm.MdiChildren;
            if (!Utils.IsNullOrEmpty(mdi)) {
                foreach (Form f in mdi) {
                    if (!forms.Contains(f)) {
                        Form[] osub = GetAllForms(f);
                        foreach (Form f2 in osub) {
                            if (!forms.Contains(f2)) {
                                forms.Add(f2);
                            }
                        }
                    }
                }
            }

            return forms.ToArray();
        }

        /// <summary>
        /// position is in parent's client coordinates, and type matches by IsAssignableFrom, so
        /// subclasses of type count as hits.
        /// </summary>
        public static Control FindChild(Control parent, Point position, Type type, bool topDown) {
            var result = default(Control);
            if (parent.InvokeRequired) {
                parent.Invoke(new MethodInvoker(() => {
                    result = FindChildUnSafe(parent, position, type, topDown); 
                }));
            }
            else {
                result = FindChildUnSafe(parent, position, type, topDown);
            }
            return result;
        }

        /// <summary>
        /// Tests only visible children whose Bounds contain position, recursing with the point
        /// converted into each hit child's coordinates.
        /// </summary>
        private static Control FindChildUnSafe(Control parent, Point position, Type type, bool topDown) {
            if (parent != null) {
                Control.ControlCollection coll = parent.Controls;
                // A control with no children yields null, except a Form, whose visible MDI
                // children are hit-tested in their place.
                if (coll.Count == 0) {
                    if (parent is Form) {
                        Form[] forms = (parent as Form).MdiChildren;
                        if (!Utils.IsNullOrEmpty(forms)) {
                            foreach (Form f in forms) {
                                if (f.Visible) {
                                    if (f.Bounds.Contains(position)) {
                                        Control ctrl = FindChild(f, PointToClient(position, parent, f), type, topDown);
                                        if (ctrl != null) {
                                            return ctrl;
                                        }

                                        // A hit MDI child form counts as the match only when
                                        // nothing inside it matched.
                                        if (type.IsAssignableFrom(f.GetType())) {
                                            return f;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    return null;
                }

                // topDown walks from index 0, the front of the z-order, and prefers the deepest
                // match by searching inside a child before testing the child itself; otherwise it
                // walks from the last index and returns a matching child before looking inside it.
                if (topDown) {
                    int cnt = coll.Count;
                    for (int i = 0; i < cnt; i++) {
                        Control ctrl = coll[i];
                        if (ctrl.Visible) {
                            if (ctrl.Bounds.Contains(position)) {
                                Control c = FindChild(ctrl, PointToClient(position, parent, ctrl), type, true);
                                if (c != null) {
                                    return c;
                                }

                                if (type.IsAssignableFrom(ctrl.GetType())) {
                                    return ctrl;
                                }
                            }
                        }
                    }
                }
                else {
                    int cnt = coll.Count;
                    for (int i = cnt - 1; i >= 0; i--) {
                        Control ctrl = coll[i];
                        if (ctrl.Visible) {
                            if (ctrl.Bounds.Contains(position)) {
                                if (type.IsAssignableFrom(ctrl.GetType())) {
                                    return ctrl;
                                }

                                Control c = FindChild(ctrl, PointToClient(position, parent, ctrl), type, false);
                                if (c != null) {
                                    return c;
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Depth-first search by type only, ignoring position and visibility; each control is
        /// tested before its descendants, so the first match in that order wins.
        /// </summary>
        public static Control FindChild(Control parent, Type type) {
            if (parent != null) {
                Control.ControlCollection coll = parent.Controls;
                if (coll.Count == 0) {
                    if (parent is Form) {
                        Form[] forms = (parent as Form).MdiChildren;
                        if (!Utils.IsNullOrEmpty(forms)) {
                            foreach (Form f in forms) {
                                if (type.IsAssignableFrom(f.GetType())) {
                                    return f;
                                }

                                Control ctrl = FindChild(f, type);
                                if (ctrl != null) {
                                    return ctrl;
                                }
                            }
                        }
                    }

                    return null;
                }

                foreach (Control ctrl in coll) {
                    if (type.IsAssignableFrom(ctrl.GetType())) {
                        return ctrl;
                    }

                    Control c = FindChild(ctrl, type);
                    if (c != null) {
                        return c;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Collects matches starting from the last child index; a matching control is added without
        /// searching inside it, so matches nested under a match are left out, unlike
        /// FindAllChildren. Returns null for a null parent and for a control with no children
        /// unless it is a Form with MDI children.
        /// </summary>
        public static IList FindChildren(Control parent, Type type) {
            IList children = null;
            if (parent != null) {
                Control.ControlCollection coll = parent.Controls;
                if (coll.Count == 0) {
                    if (parent is Form) {
                        Form[] forms = (parent as Form).MdiChildren;
                        if (!Utils.IsNullOrEmpty(forms)) {
                            children = new List<Control>();
                            foreach (Form f in forms) {
                                if (type.IsAssignableFrom(f.GetType())) {
                                    children.Add(f);
                                }
                                else {
                                    IList c3 = FindChildren(f, type);
                                    if (c3 != null) {
                                        foreach (Control c2 in c3) {
                                            children.Add(c2);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    return children;
                }

                children = new List<Control>();
                {
                    int cnt = coll.Count;
                    for (int i = cnt - 1; i >= 0; i--) {
                        Control ctrl = coll[i];
                        if (type.IsAssignableFrom(ctrl.GetType())) {
                            children.Add(ctrl);
                        }
                        else {
                            IList c2 = FindChildren(ctrl, type);
                            if (c2 != null) {
                                foreach (Control c3 in c2) {
                                    children.Add(c3);
                                }
                            }
                        }
                    }
                }
            }

            return children;
        }

        /// <summary>
        /// Like FindChildren, but it also searches inside matching controls, so each nested match
        /// is added after the matching ancestor that holds it.
        /// </summary>
        public static IList FindAllChildren(Control parent, Type type) {
            IList children = null;
            if (parent != null) {
                Control.ControlCollection coll = parent.Controls;
                if (coll.Count == 0) {
                    if (parent is Form) {
                        Form[] forms = (parent as Form).MdiChildren;
                        if (!Utils.IsNullOrEmpty(forms)) {
                            children = new List<Control>();
                            foreach (Form f in forms) {
                                if (type.IsAssignableFrom(f.GetType())) {
                                    children.Add(f);
                                }

                                IList c3 = FindAllChildren(f, type);
                                if (c3 != null) {
                                    foreach (Control c2 in c3) {
                                        children.Add(c2);
                                    }
                                }
                            }
                        }
                    }

                    return children;
                }

                children = new List<Control>();
                {
                    int cnt = coll.Count;
                    for (int i = cnt - 1; i >= 0; i--) {
                        Control ctrl = coll[i];
                        if (type.IsAssignableFrom(ctrl.GetType())) {
                            children.Add(ctrl);
                        }

                        IList c2 = FindAllChildren(ctrl, type);
                        if (c2 != null) {
                            foreach (Control c3 in c2) {
                                children.Add(c3);
                            }
                        }
                    }
                }
            }

            return children;
        }

        /// <summary>
        /// child itself is not tested; the walk follows MdiParent instead of Parent for forms and
        /// returns the first ancestor assignable to type, or null.
        /// </summary>
        public static Control FindParent(Control child, Type type) {
            Control parent = (child != null ? child.Parent : null);
            while (parent != null) {
                if (type.IsAssignableFrom(parent.GetType())) {
                    return parent;
                }
                else {
                    if (parent is Form) {
                        parent = (parent as Form).MdiParent;
                    }
                    else {
                        parent = parent.Parent;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Looks for a control of the given type under the center of topForm's client area,
        /// searched in the other visible open forms from the last entry of Application.OpenForms
        /// backwards, and stops at the first hit.
        /// </summary>
        public static Control FindUnderlying(Form topForm, Type type) {
            // Calls itself again on the UI thread, so the search below always runs there.
            if (topForm.InvokeRequired) {
                Control underlying = null;
                topForm.Invoke(new MethodInvoker(() => {
                    underlying = FindUnderlying(topForm, type);
                }));
                return underlying;
            }
            else {
                Control result = null;
                if (topForm.Created) {
                    try {
                        // The probe point is the client center, e.g. (200,150) for a 400x300
                        // client area; it is mapped into each candidate's top-level form.
                        Point poolPoint = new Point(topForm.ClientSize.Width/2, topForm.ClientSize.Height/2);
                        FormCollection forms = Application.OpenForms;
                        if (forms != null) {
                            for (int i = forms.Count - 1; i >= 0; i--) {
                                Form f = forms[i];

                                if (!Equals(f, topForm)) {
                                    if (f.Visible) {
                                        // Each form is resolved to its top-level form, following
                                        // MDI parents, and the hit test is made against that outer
                                        // form.
                                        Form tp = GetTopLevelControl(f) as Form;
                                        if (tp == null) {
                                            continue;
                                        }

                                        Point poolPoint2 = PointToClient(poolPoint, topForm, tp);
                                        // Only points inside the candidate's client area are
                                        // searched, and the form itself is the fallback when none
                                        // of its children matches.
                                        if (poolPoint2.X >= 0) {
                                            if (poolPoint2.X < tp.ClientSize.Width && poolPoint2.Y >= 0) {
                                                if (poolPoint2.Y < tp.ClientSize.Height) {
                                                    Control ctrl = FindChild(tp, poolPoint2, type, true);
                                                    if (ctrl == null && type.IsAssignableFrom(tp.GetType())) {
                                                        ctrl = tp;
                                                    }

                                                    result = ctrl;
                                                }
                                            }
                                        }
                                    }

                                    if (object.ReferenceEquals(null, result) == false) {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex) {
                        // Exceptions during the search are logged rather than passed to the
                        // caller.
                        JLog.Error = ex;
                    }
                }

                return result;
            }
        }
        
        /// <summary>
        /// Takes TopLevelControl, or ctrl itself when that is null, then climbs the MdiParent
        /// links; if that reaches another form it recurses, because the MDI parent can itself sit
        /// inside another top-level control.
        /// </summary>
        public static Control GetTopLevelControl(Control ctrl) {
            if (ctrl == null) {
                return null;
            }

            Control result = ctrl.TopLevelControl ?? ctrl;
            Form f = result as Form;
            if (f != null) {
                while (f.MdiParent != null) {
                    f = f.MdiParent;
                }

                if (Equals(result, f) == false) {
                    return GetTopLevelControl(f);
                }
            }

            return result;
        }

        public static string GetLayoutInfo(Control control) {
            return GetLayoutInfo(control, 0);
        }

        /// <summary>
        /// Writes one line per control, indented four spaces per depth level, and recurses through
        /// Controls; because ClientRectangle always starts at (0,0), it is added whenever the
        /// control is not at the origin, as well as when it is smaller than Bounds.
        /// </summary>
        private static string GetLayoutInfo(Control control, int indent) {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (control != null) {
                string prefix = Prefix(indent);
                sb.Append("\n" + prefix + Utils.Id(control) + " bounds: " + control.Bounds);
                if (control.ClientRectangle.Equals(control.Bounds) == false) {
                    sb.Append(" client: " + control.ClientRectangle);
                }

                Control.ControlCollection coll = control.Controls;
                foreach (Control c in coll) {
                    sb.Append(GetLayoutInfo(c, indent + 1));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds the indent string, e.g. a depth of 2 gives eight spaces.
        /// </summary>
        private static string Prefix(int indent) {
            string prefix = "";
            for (int i = 0; i < indent; i++) {
                prefix += "    ";
            }

            return prefix;
        }

        /// <summary>
        /// Disposes every descendant bottom-up but not target itself; the children are copied into
        /// a list first because disposing a control removes it from its parent's Controls, which
        /// would break an enumeration in progress.
        /// </summary>
        public static void DisposeChildTree(Control target) {
            if (target != null) {
                Control.ControlCollection coll = target.Controls;

                List<Control> haveToDisposeChildren = new List<Control>();
                foreach (Control c in coll) {
                    if (c != null) {
                        haveToDisposeChildren.Add(c);
                    }
                }

                foreach (Control c in haveToDisposeChildren) {
                    DisposeChildTree(c);
                    c.Dispose();
                }
            }
        }

        /// <summary>
        /// Invalidates container and every descendant, and logs an entry for each one.
        /// </summary>
        public static void InvalidateTree(Control container) {
            if (container != null) {
                container.Invalidate();
                JLog.Info = "Invalidate:" + Utils.Id(container);
                Control.ControlCollection coll = container.Controls;
                foreach (Control ctrl in coll) {
                    InvalidateTree(ctrl);
                }
            }
        }

        /// <summary>
        /// Queues a full invalidation of each open form with BeginInvoke, so each one runs on the
        /// form's own UI thread and the caller does not wait.
        /// </summary>
        public static void InvalidateAll() {
            FormCollection forms = Application.OpenForms;
            foreach (Form f in forms) {
                if (f != null) {
                    Invalidate(f);
                }
            }
        }

        private static void Invalidate(Form form) {
            // Invalidate(true) also invalidates all of the form's child controls.
            form.BeginInvoke(new MethodInvoker(() => form.Invalidate(true)));
        }

        /// <summary>
        /// Checks only Bounds, so hidden children can be returned; the first hit from index 0 wins,
        /// and a null parent gives null.
        /// </summary>
        public static Control GetChildAtPoint(Control parent, Point pt) {
            int cnt = (parent != null ? parent.Controls.Count : 0);
            for (int i = 0; i < cnt; i++) {
                if (parent.Controls[i].Bounds.Contains(pt)) {
                    return parent.Controls[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Compares by reference and returns -1 when child is not found or parent is null.
        /// </summary>
        public static int GetChildIndex(Control parent, Control child) {
            int cnt = (parent != null ? parent.Controls.Count : 0);
            for (int i = 0; i < cnt; i++) {
                if (object.ReferenceEquals(parent.Controls[i], child)) {
                    return i;
                }
            }

            return -1;
        }

        [Obsolete("use PointToScreen", true)]
        public static Point PointToScreenDoNotUse(Point p, Control source) {
            // Adds every Bounds location up the Parent chain, following MdiParent for forms,
            // including the outermost form's own location.
            Point result = p;
            while (source != null) {
                result += (Size) source.Bounds.Location;
                if (source is Form) {
                    source = (source as Form).MdiParent;
                }
                else {
                    source = source.Parent;
                }
            }

            return result;
        }

        public static void DisposeChildControls(Control parent) {
            // The children are copied out before Clear empties the collection, and only the direct
            // children are disposed here.
            Control[] children = new Control[parent.Controls.Count];
            parent.Controls.CopyTo(children, 0);
            parent.Controls.Clear();
            foreach (Control c in children) {
                c.Dispose();
            }
        }
    }
}
