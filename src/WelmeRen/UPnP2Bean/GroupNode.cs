/*
 * Tree node for a named group, with no pane or Tag, so both UPnPNode accessors return null.
 */
using System.Web;
using System.Windows.Forms;
using System.Web.UI;
using OpenSource.UPnP;

namespace WelmeRen.UPnP2Bean {
    public class GroupNode : UPnPNode {

        public GroupNode(string name) {
            Text = name;
            ImageIndex = SelectedImageIndex = (int)IMGs.GROUP;
            Checked = false;
        }

    }
}
