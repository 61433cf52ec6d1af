/*
 * Tree node for a UPnP service, holding the service as its Tag and a ServicePane for its
 * properties.
 */
using System.Web;
using System.Windows.Forms;
using System.Web.UI;
using OpenSource.UPnP;

namespace WelmeRen.UPnP2Bean {
    public class ServiceNode : UPnPNode {

        public ServiceNode(UPnPService s) {
            Text = s.ServiceID;
            ImageIndex = SelectedImageIndex = (int)IMGs.SERVICE;
            pane = new ServicePane(s);
            Tag = s;
            Checked = true;
            // Only evented state variables get child nodes, and every action is added after them.
            foreach (UPnPStateVariable v in s.GetStateVariables()) {
                if (v.SendEvent) {
                    Nodes.Add(new StateVariableNode(v));
                }
            }
            foreach (UPnPAction a in s.GetActions()) {
                Nodes.Add(new ActionNode(a));
            }
        }
    }
}
