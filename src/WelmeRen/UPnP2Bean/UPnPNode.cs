/*
 * Base tree node for the UPnP tree: subclasses set pane and Tag, which GetPropertiesPane and
 * GetUPnPObject return, or null when unset.
 */
using System.Windows.Forms;
using OpenSource.UPnP;

namespace WelmeRen.UPnP2Bean {
    public abstract class UPnPNode : TreeNode {
        protected UserControl pane;
        protected string uri;
        public string InCodeName = "";


        protected UPnPNode() {
        }
        public string URI {
            get {
                return uri;
            }
            set {
                uri = value;
            }
        }
        public UserControl GetPropertiesPane() {
            return pane;
        }
        public object GetUPnPObject() {
            return Tag;
        }
        /// <summary>
        /// Hides TreeNode.Name, so reading or setting Name uses the displayed Text instead.
        /// </summary>
        new public string Name {
            get {
                return Text;
            }
            set {
                Text = value;
            }
        }
    }
}
