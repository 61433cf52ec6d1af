/*
 * Turns a tree of checked UPnP devices, services, actions and state variables into a CodeDom
 * compile unit that declares one proxy class per checked device. GenerateCode walks the device
 * nodes and hands each one to GenerateClass. GenerateClass builds the class skeleton and then
 * calls GenerateServiceClass for every checked service, which in turn calls GenerateSubscribeOK,
 * GenerateEventedStateVariable and GenerateAction for that service's children. Statements are
 * appended to the generated _FireDeviceOK method and to the per-service subscribe handlers as each
 * service and variable is visited, so the order of visits becomes the order of the generated
 * statements. The actionNames and collidingNames lists are shared by these calls to give duplicate
 * action names a service prefix. Both lists keep their contents between devices and between
 * GenerateCode calls on the same instance.
 */
using System;
using System.Collections;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.CSharp;
using OpenSource.UPnP;
using WelmeRen.Util;

namespace WelmeRen.UPnP2Bean
{
    /// <summary>
    /// Holds the output settings given at construction and the two action-name lists; all other
    /// state lives in the CodeDom objects that the private methods pass to each other.
    /// </summary>
    public class UPnPProxyCodeGenerator
    {
        /// <summary>
        /// Argument of the Bean attribute placed on every generated class.
        /// </summary>
        private const string UPnPBeanIdentifier = "UPnP Device";
        /// <summary>
        /// Name of the single CodeDom namespace that receives every generated class.
        /// </summary>
        private string ns_;
        /// <summary>
        /// When not null, replaces the device's in-code name as the name of the generated class.
        /// </summary>
        private string cname_;
        private bool async_;
        private bool safePoll_;
        /// <summary>
        /// Every action name recorded so far, across all services and devices this generator has
        /// visited; a name recorded a second time goes to collidingNames instead.
        /// </summary>
        private ArrayList actionNames = new ArrayList();
        /// <summary>
        /// Action names that must be emitted with the service field name as prefix. GenerateAction
        /// removes one entry each time it uses one, so a name listed twice prefixes two later
        /// actions.
        /// </summary>
        private ArrayList collidingNames = new ArrayList();

        #region Constructors & destructor
        /// <summary>
        /// Leaves the class name null, so each class keeps its device's in-code name, and leaves
        /// both flags false.
        /// </summary>
        public UPnPProxyCodeGenerator(string namespaceName)
        {
            this.ns_ = namespaceName;
        }
        /// <summary>
        /// Also takes a class name that overrides each device's in-code name.
        /// </summary>
        public UPnPProxyCodeGenerator(string namespaceName, string className, bool async, bool safePolling)
        {
            this.ns_ = namespaceName;
            this.cname_ = className;
            this.async_ = async;
            this.safePoll_ = safePolling;
        }
        #endregion

        #region public methods
        /// <summary>
        /// Expects every top-level node of the tree to be a DeviceNode, because the foreach casts
        /// each one and throws InvalidCastException otherwise. Unchecked devices produce nothing;
        /// with none checked, the unit holds only the namespace, the imports and the assembly
        /// attribute.
        /// </summary>
        public CodeCompileUnit GenerateCode(TreeView tv)
        {
            CodeCompileUnit cu = new CodeCompileUnit();
            CodeNamespace cn = new CodeNamespace(ns_);
            cu.Namespaces.Add(cn);
            
            {
                CodeTypeReference _A = new CodeTypeReference(typeof(System.Reflection.AssemblyVersionAttribute));
                // Stamps the generated assembly with the version string taken from
                // RuntimeVersion.FullVersion.
                System.CodeDom.CodeAttributeDeclaration _CL = new System.CodeDom.CodeAttributeDeclaration(_A, new CodeAttributeArgument[] { new CodeAttributeArgument(new CodePrimitiveExpression(RuntimeVersion.FullVersion))});
                cu.AssemblyCustomAttributes.Add(_CL);
            }

            // The generated classes name IProxyBean, Bean and the handler delegate types without a
            // namespace, so those names must resolve through these imports.
            cn.Imports.Add(new CodeNamespaceImport("System"));
            cn.Imports.Add(new CodeNamespaceImport("OpenSource.UPnP"));
            cn.Imports.Add(new CodeNamespaceImport("WelmeRen.Beans"));
            foreach (DeviceNode d in tv.Nodes)
            {
                if (d.Checked)
                {
                    // The delegate type names are passed as strings and are not declared here. The
                    // generated code compiles only if the referenced assembly (WelmeRen.Beans is
                    // imported) declares VoidDelegateHandler and StringDelegateHandler.
                    GenerateClass(d, "VoidDelegateHandler", "StringDelegateHandler", cn, d.URI);
                }
            }
            return cu;
        }
        #endregion
        /********************* major CodeDom generation function *******************/
        #region private methods
        private void GenerateClass(DeviceNode dn, string VOID_CB_STR, string STR_CB_STR, CodeNamespace cn, string uri)
        {
            // Builds one proxy class for a device node: the fixed connection members first, then
            // one block per checked service, and finally the _DeviceOK raise appended to
            // _FireDeviceOK. The node's UPnP object must be a UPnPDevice or the cast throws. The
            // generated constructor calls _TryToConnect, which creates a UPnPDeviceFactory for
            // _uri; the factory then calls back either _FireDeviceOK or _FireDeviceFailed.
            OpenSource.UPnP.UPnPDevice d = (OpenSource.UPnP.UPnPDevice)dn.GetUPnPObject();

            CodeTypeDeclaration ctd = new CodeTypeDeclaration(dn.InCodeName);
            ctd.BaseTypes.Add("IProxyBean");
            cn.Types.Add(ctd);
            if (cname_ != null)
                ctd.Name = cname_;
            ctd.CustomAttributes.Add(new System.CodeDom.CodeAttributeDeclaration("Bean", new CodeAttributeArgument[] { new CodeAttributeArgument(new CodePrimitiveExpression(UPnPBeanIdentifier))}));
            /*events*/
            CodeMemberEvent _DeviceOK = new CodeMemberEvent();
            // _DeviceOK and _DeviceFailed use the void handler type and _UDN uses the string
            // handler type. The generated code raises each of the three only after a null check,
            // so an instance with no subscribers runs without error.
            _DeviceOK.Attributes = MemberAttributes.Public;
            _DeviceOK.Name = "_DeviceOK";
            _DeviceOK.Type = new CodeTypeReference(VOID_CB_STR);
            ctd.Members.Add(_DeviceOK);

            CodeMemberEvent _DeviceFailed = new CodeMemberEvent();
            _DeviceFailed.Attributes = MemberAttributes.Public;
            _DeviceFailed.Name = "_DeviceFailed";
            _DeviceFailed.Type = new CodeTypeReference(VOID_CB_STR);
            ctd.Members.Add(_DeviceFailed);

            CodeMemberEvent _UDN = new CodeMemberEvent();
            _UDN.Attributes = MemberAttributes.Public;
            _UDN.Name = "_UDN";
            _UDN.Type = new CodeTypeReference(STR_CB_STR);
            ctd.Members.Add(_UDN);

            /*********members**********/

            CodeMemberField _uri = new CodeMemberField(typeof(System.String), "_uri");
            _uri.InitExpression = new CodePrimitiveExpression(uri);
            ctd.Members.Add(_uri);

            // _isConnected starts false. It is set true only in _FireDeviceOK and set false in
            // _FireDeviceFailed, which _Disconnect also reaches.
            CodeMemberField _isConnected = new CodeMemberField(typeof(System.Boolean), "_isConnected");
            _isConnected.InitExpression = new CodePrimitiveExpression(false);
            ctd.Members.Add(_isConnected);
            
            // Declared here but filled in further down, because the Uri setter and _TryToConnect
            // need a call to it before its body exists; _deviceDisconnection is that shared
            // this._Disconnect() statement.
            CodeMemberMethod _disconnect = new CodeMemberMethod();
            _disconnect.Name = "_Disconnect";
            _disconnect.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            _disconnect.ReturnType = new CodeTypeReference(typeof(void));
            CodeStatement _deviceDisconnection = new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), _disconnect.Name)));
            
            // Same pattern: _deviceConnection is the this._TryToConnect() statement reused by the
            // Uri setter and the constructor.
            CodeMemberMethod _tryToConnect = new CodeMemberMethod();
            _tryToConnect.Name = "_TryToConnect";
            _tryToConnect.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            _tryToConnect.ReturnType = new CodeTypeReference(typeof(void));
            CodeStatement _deviceConnection = new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), _tryToConnect.Name)));
            /* Properties */
            CodeMemberProperty _isConnectedProperty = new CodeMemberProperty();
            _isConnectedProperty.Name = "IsConnected";
            _isConnectedProperty.Type = new CodeTypeReference(typeof(System.Boolean));
            _isConnectedProperty.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            _isConnectedProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), _isConnected.Name)));
            ctd.Members.Add(_isConnectedProperty);

            // The generated setter disconnects, stores the new value, then reconnects only when
            // the value is neither null nor empty. Setting Uri to an empty string therefore leaves
            // the instance disconnected, with _FireDeviceFailed already run by _Disconnect.
            CodeMemberProperty _uriProperty = new CodeMemberProperty();
            _uriProperty.Name = "Uri";
            _uriProperty.Type = new CodeTypeReference(typeof(System.String));
            _uriProperty.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            _uriProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), _uri.Name)));
            _uriProperty.SetStatements.Add(_deviceDisconnection);
            _uriProperty.SetStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), _uri.Name), new CodePropertySetValueReferenceExpression()));
            // Emitted as String.IsNullOrEmpty(this._uri) == false; it reads the field after the
            // assignment, so it tests the new value.
            CodeConditionStatement _uriCondition = new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(null, "String.IsNullOrEmpty"), new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), _uri.Name)),CodeBinaryOperatorType.ValueEquality, new CodePrimitiveExpression(false)));
            _uriCondition.TrueStatements.Add(_deviceConnection);
            _uriProperty.SetStatements.Add(_uriCondition);
            ctd.Members.Add(_uriProperty);

            /* Device properties mirrors */
            CodeMemberField _deviceField = new CodeMemberField(typeof(OpenSource.UPnP.UPnPDevice), "_device");
            _deviceField.Attributes = MemberAttributes.Private;
            _deviceField.InitExpression = new CodePrimitiveExpression(null);
            ctd.Members.Add(_deviceField);
            // _factory holds the UPnPDeviceFactory created by the last _TryToConnect; _Disconnect
            // shuts it down when it is not null.
            CodeMemberField _factory = new CodeMemberField(typeof(OpenSource.UPnP.UPnPDeviceFactory), "_factory");
            _factory.Attributes = MemberAttributes.Private;
            _factory.InitExpression = new CodePrimitiveExpression(null);
            ctd.Members.Add(_factory);

            /* UDN notification */
            CodeMemberMethod _getUDN = new CodeMemberMethod();
            // The generated body raises _UDN with the device's UniqueDeviceName only when _UDN has
            // subscribers and _device is set, so calling it before the device is found does
            // nothing.
            _getUDN.Name = "_GetUDN";
            _getUDN.ReturnType = new CodeTypeReference(typeof(void));
            _getUDN.Attributes = MemberAttributes.Public;
            CodeDelegateInvokeExpression _udnInvoke = new CodeDelegateInvokeExpression(new CodeEventReferenceExpression(new CodeThisReferenceExpression(), _UDN.Name));
            _udnInvoke.Parameters.Add(new CodeFieldReferenceExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), _deviceField.Name), "UniqueDeviceName"));
            CodeStatement _udnCall = new CodeExpressionStatement(_udnInvoke);
            CodeBinaryOperatorExpression _udnCondition = new CodeBinaryOperatorExpression(
                new CodeBinaryOperatorExpression(new CodeEventReferenceExpression(new CodeThisReferenceExpression(), _UDN.Name), CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression()),
                CodeBinaryOperatorType.BooleanAnd,
                new CodeBinaryOperatorExpression(new CodeEventReferenceExpression(new CodeThisReferenceExpression(), _deviceField.Name), CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression()));
            _getUDN.Statements.Add(new CodeConditionStatement(_udnCondition, _udnCall));
            ctd.Members.Add(_getUDN);

            /* Device found callback */
            CodeMemberMethod _FireDeviceOk = new CodeMemberMethod();
            // Matches the UPnPDeviceHandler signature (factory, device, uri), so _TryToConnect can
            // pass it to the factory. Only the device assignment and the connected flag are added
            // here; the service setup and the _DeviceOK raise are appended later.
            _FireDeviceOk.Name = "_FireDeviceOK";
            _FireDeviceOk.ReturnType = new CodeTypeReference(typeof(void));
            _FireDeviceOk.Parameters.Add(new CodeParameterDeclarationExpression(typeof(OpenSource.UPnP.UPnPDeviceFactory), "factory"));
            CodeParameterDeclarationExpression _deviceParam = new CodeParameterDeclarationExpression(typeof(OpenSource.UPnP.UPnPDevice), "device");
            _FireDeviceOk.Parameters.Add(_deviceParam);
            _FireDeviceOk.Parameters.Add(new CodeParameterDeclarationExpression(typeof(System.Uri), "uri"));
            CodeAssignStatement _deviceAssign = new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), _deviceField.Name), new CodeArgumentReferenceExpression(_deviceParam.Name));
            CodeAssignStatement _connectedAssign = new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), _isConnected.Name), new CodePrimitiveExpression(true));
            CodeStatement _deviceOkCall = new CodeExpressionStatement(new CodeDelegateInvokeExpression(new CodeEventReferenceExpression(new CodeThisReferenceExpression(), _DeviceOK.Name)));
            // Built now but appended only after the service loop at the end of this method.
            CodeConditionStatement _deviceOkCondition = new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodeEventReferenceExpression(new CodeThisReferenceExpression(), _DeviceOK.Name), CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression()), _deviceOkCall);
            _FireDeviceOk.Statements.Add(_deviceAssign);
            _FireDeviceOk.Statements.Add(_connectedAssign);
            ctd.Members.Add(_FireDeviceOk);

            /* Device failure callback */
            CodeMemberMethod _fireDeviceFailed = new CodeMemberMethod();
            // Matches the UPnPDeviceFailedHandler signature (factory, uri, exception).
            _fireDeviceFailed.Name = "_FireDeviceFailed";
            _fireDeviceFailed.ReturnType = new CodeTypeReference(typeof(void));
            _fireDeviceFailed.Parameters.Add(new CodeParameterDeclarationExpression(typeof(OpenSource.UPnP.UPnPDeviceFactory), "factory"));
            _fireDeviceFailed.Parameters.Add(new CodeParameterDeclarationExpression(typeof(System.Uri), "uri"));
            _fireDeviceFailed.Parameters.Add(new CodeParameterDeclarationExpression(typeof(System.Exception), "e"));
            // A failure whose message equals the timeout text returns at once, leaving
            // _isConnected and _DeviceFailed untouched. When e is null the null test
            // short-circuits, so the method marks the instance disconnected and raises
            // _DeviceFailed.
            CodeConditionStatement _timeoutCondition = new CodeConditionStatement();
            _timeoutCondition.Condition = new CodeBinaryOperatorExpression(
                new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression("e"), CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null)),
                CodeBinaryOperatorType.BooleanAnd,
                new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression("e.Message"), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression("Timeout occured trying to fetch description documents")));
            _timeoutCondition.TrueStatements.Add(new CodeMethodReturnStatement());
            _fireDeviceFailed.Statements.Add(_timeoutCondition);
            _fireDeviceFailed.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), _isConnected.Name), new CodePrimitiveExpression(false)));
            CodeStatement _deviceFailedCall = new CodeExpressionStatement(new CodeDelegateInvokeExpression(new CodeEventReferenceExpression(new CodeThisReferenceExpression(), _DeviceFailed.Name)));
            _fireDeviceFailed.Statements.Add(new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodeEventReferenceExpression(new CodeThisReferenceExpression(), _DeviceFailed.Name), CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression()), _deviceFailedCall));
            ctd.Members.Add(_fireDeviceFailed);

            /* Connection */
            _tryToConnect.Statements.Add(_deviceDisconnection);
            // Generated: this._factory = new UPnPDeviceFactory(new Uri(this._uri), 900, ...), with
            // _FireDeviceOK and _FireDeviceFailed as the callbacks. _Disconnect runs first, so any
            // factory from an earlier attempt is shut down before it is replaced. The Uri setter
            // calls this only for a non-empty value; the constructor calls it with whatever _uri
            // was initialised to.
            _tryToConnect.Statements.Add(new CodeAssignStatement(
                new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), _factory.Name),
                new CodeObjectCreateExpression(typeof(OpenSource.UPnP.UPnPDeviceFactory),
                    new CodeObjectCreateExpression(typeof(System.Uri), new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), _uri.Name)),
                    new CodePrimitiveExpression(900),
                    new CodeObjectCreateExpression(typeof(OpenSource.UPnP.UPnPDeviceFactory.UPnPDeviceHandler), new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), _FireDeviceOk.Name)),
                    new CodeObjectCreateExpression(typeof(OpenSource.UPnP.UPnPDeviceFactory.UPnPDeviceFailedHandler), new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), _fireDeviceFailed.Name)))));
            ctd.Members.Add(_tryToConnect);

            /* Disconnection */
            CodeConditionStatement _shutdownCondition = new CodeConditionStatement(
                new CodeBinaryOperatorExpression(new CodeEventReferenceExpression(new CodeThisReferenceExpression(), _factory.Name), CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression()),
                new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), _factory.Name), "Shutdown")));
            // _Disconnect passes three nulls, so the timeout test in _FireDeviceFailed is skipped.
            // Every disconnect therefore clears _isConnected and raises _DeviceFailed when it has
            // subscribers. Because _TryToConnect begins with _Disconnect, each connection attempt
            // raises it too.
            CodeMethodInvokeExpression _deviceFailedInvoke = new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), _fireDeviceFailed.Name));
            _deviceFailedInvoke.Parameters.Add(new CodePrimitiveExpression(null));
            _deviceFailedInvoke.Parameters.Add(new CodePrimitiveExpression(null));
            _deviceFailedInvoke.Parameters.Add(new CodePrimitiveExpression(null));
            _disconnect.Statements.Add(_shutdownCondition);
            _disconnect.Statements.Add(new CodeExpressionStatement(_deviceFailedInvoke));
            ctd.Members.Add(_disconnect);

            /* Constructor */
            CodeConstructor _ctor = new CodeConstructor();
            // The generated constructor starts a connection at once to the address baked into
            // _uri.
            _ctor.Attributes = MemberAttributes.Public;
            _ctor.Statements.Add(_deviceConnection);
            ctd.Members.Add(_ctor);

            /* Add functional ID parser method */
            CodeMethodReferenceExpression _FuncIDParser = null;
            // Only a device with exactly this URN gets the parser. Otherwise _FuncIDParser stays
            // null, and GenerateEventedStateVariable checks for that before using it.
            if (d.DeviceURN == "urn:welmeren-fr:device:FunctionalDevice:1")
            {
                CodeMemberMethod _probeEventParse = new CodeMemberMethod();
                _probeEventParse.Name = "_ProbeEventParse";
                _probeEventParse.ReturnType = new CodeTypeReference(typeof(string));                    
                _probeEventParse.Attributes = MemberAttributes.Private;      
          
                CodeParameterDeclarationExpression _msgParam = new CodeParameterDeclarationExpression(typeof(string), "msg");
                CodeArgumentReferenceExpression _msgArg = new CodeArgumentReferenceExpression(_msgParam.Name);
                _probeEventParse.Parameters.Add(_msgParam);
                
                // Generated: return msg.Substring(msg.IndexOf('|') + 1). For "ab|42", IndexOf
                // gives 2, the start is 3 and the result is "42". With no '|', IndexOf gives -1,
                // the start is 0 and msg comes back whole. A null msg throws.
                _probeEventParse.Statements.Add(
                    new CodeMethodReturnStatement(new CodeMethodInvokeExpression(
                    _msgArg
                    , "Substring"
                    , new CodeBinaryOperatorExpression(
                        new CodeMethodInvokeExpression(
                        _msgArg 
                        ,"IndexOf", new CodePrimitiveExpression('|')),
                        CodeBinaryOperatorType.Add,
                        new CodePrimitiveExpression(1)
                        ))));
                
                _FuncIDParser = new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), _probeEventParse.Name);
                ctd.Members.Add(_probeEventParse);
            }

             
            // Each child of a device node is cast to ServiceNode, so any other node type there
            // throws; unchecked services are skipped.
            foreach(ServiceNode sn in dn.Nodes)
            {
                if (sn.Checked)
                {
                    // Collision bookkeeping covers all action nodes of the service, checked or
                    // not, and runs before GenerateServiceClass emits them. Example: services A
                    // and B, visited in that order, both have Play. A's Play goes into actionNames
                    // and is emitted as Play; B's Play lands in collidingNames, so GenerateAction
                    // prefixes it with B's service field name.
                    foreach (UPnPNode un in sn.Nodes)

                        if (un.GetType() == typeof(ActionNode))
                        {
                            if (actionNames.Contains(un.Name))
                            {
                                collidingNames.Add(un.Name);
                            }
                            else
                            {
                                actionNames.Add(un.Name);
                            }
                        }
                    GenerateServiceClass(sn, d, _deviceField, _FireDeviceOk, _FuncIDParser , ctd, cn);
                }
            }
            // _DeviceOK is raised once the services are set and subscribed, so its handlers can act.
            _FireDeviceOk.Statements.Add(_deviceOkCondition);
        }

        /// <summary>
        /// Emits the members for one service: a private UPnPService field, an assignment of that
        /// field inside _FireDeviceOK, and then the members for each checked state variable and
        /// action. If the device has no service under the node's name, only log lines are written
        /// and nothing is generated.
        /// </summary>
        private void GenerateServiceClass(ServiceNode sn, UPnPDevice _d, 
            CodeMemberField _deviceField, CodeMemberMethod _FireDeviceOK, 
            CodeMethodReferenceExpression _FuncIDParser,
            CodeTypeDeclaration ctd, CodeNamespace cn)
        {
            // Looks the service up on the device by the node's name; the generated code repeats
            // the same lookup by name at run time.
            OpenSource.UPnP.UPnPService _s = _d.GetService(sn.Name);

            if (_s != null)
            {

                /* Declare UPnP Service member variable */
                CodeMemberField _sField = new CodeMemberField(typeof(OpenSource.UPnP.UPnPService), Identifier("_" + sn.Name));
                // The field name is Identifier("_" + service name), which strips the URN parts
                // listed in Identifier; members derived from this service use it as their prefix.
                _sField.Attributes = MemberAttributes.Private;
                _sField.InitExpression = new CodePrimitiveExpression(null);
                ctd.Members.Add(_sField);

                // Generated: this.<field> = this._device.GetService("<name>"), added to
                // _FireDeviceOK so the field is set once the device is found; generated actions
                // check this field for null before invoking.
                CodeAssignStatement _sAssign = 
                    new CodeAssignStatement(
                    new CodeFieldReferenceExpression(
                    new CodeThisReferenceExpression(),
                    _sField.Name),
                    new CodeMethodInvokeExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(),_deviceField.Name),"GetService",
                    new CodePrimitiveExpression(sn.Name)));

                _FireDeviceOK.Statements.Add(_sAssign);

                // The subscribe handler is created lazily on the first checked state variable, so
                // a service with only actions gets no subscription and no handler.
                CodeMemberMethod _subscribeServiceOK = null;
                foreach (UPnPNode node in sn.Nodes)
                {
                    if (node.Checked)
                    {
                        // Uses an exact type comparison, so a subclass of StateVariableNode or
                        // ActionNode falls through to the logging branch.
                        if (node.GetType() == typeof(StateVariableNode))
                        {
                            if (_subscribeServiceOK == null)
                            {
                                GenerateSubscribeOK(_sField, _FireDeviceOK, out _subscribeServiceOK, ctd);
                            }
                            GenerateEventedStateVariable(node, _s, _sField,
                                _subscribeServiceOK, _FuncIDParser, ctd,cn);
                        }
                        else if (node.GetType() == typeof(ActionNode))
                        {
                            GenerateAction(node, _s, _sField, ctd, cn);
                        }
                        else
                        {
                            Logger.Fatal("Unknown node type in UPnP Service !!!...");
                            Logger.Fatal("Node: " +node.Name + " Type: " + node.GetType());                            
                        }                        
                    }
                }
            }
            else
            {
                Logger.Fatal("UPnP Service is null !!!...");
            }
        }
        /// <summary>
        /// Creates &lt;field&gt;_SubscribeServiceOK(UPnPService sender, bool OK) with an empty body
        /// and appends this.&lt;field&gt;.Subscribe(60, new UPnPEventSubscribeHandler(...)) to
        /// _FireDeviceOK. GenerateEventedStateVariable later fills that body, so the state-variable
        /// fields are set and the handlers attached only when the subscription callback runs.
        /// </summary>
        private void GenerateSubscribeOK( CodeMemberField _SField, 
            CodeMemberMethod _DeviceOK, out CodeMemberMethod _FireSubscribeServiceOK,
            CodeTypeDeclaration ctd )
        {
            _FireSubscribeServiceOK = new CodeMemberMethod();
            // Built from the service field name, so each service gets its own handler.
            _FireSubscribeServiceOK.Name = _SField.Name + "_SubscribeServiceOK";
            _FireSubscribeServiceOK.Attributes = MemberAttributes.Private;
            _FireSubscribeServiceOK.ReturnType = new CodeTypeReference(typeof(void));
            _FireSubscribeServiceOK.Parameters.Add(new CodeParameterDeclarationExpression(typeof(OpenSource.UPnP.UPnPService), "sender"));
            _FireSubscribeServiceOK.Parameters.Add(new CodeParameterDeclarationExpression(typeof(System.Boolean), "OK"));
            ctd.Members.Add(_FireSubscribeServiceOK);

            CodeFieldReferenceExpression _sFieldRef = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), _SField.Name);
            CodeMethodInvokeExpression _subscribe = new  CodeMethodInvokeExpression(_sFieldRef,
                "Subscribe",
                new CodePrimitiveExpression(60),
                new CodeObjectCreateExpression(typeof(OpenSource.UPnP.UPnPService.UPnPEventSubscribeHandler),
                new CodeMethodReferenceExpression(new CodeThisReferenceExpression(),
                _FireSubscribeServiceOK.Name)));
            _DeviceOK.Statements.Add(_subscribe);
        }
        /// <summary>
        /// For one evented variable, emits a private field, a handler delegate, a public event and
        /// a Fire_..._Evented method. It also adds statements to the subscribe handler that fetch
        /// the variable and attach that method to its OnModified. The names use _svName, which is
        /// the plain variable name unless a field for that name already exists in the class.
        /// </summary>
        private void GenerateEventedStateVariable(UPnPNode childNode, OpenSource.UPnP.UPnPService upnpservice,
            CodeMemberField _SField,
            CodeMemberMethod _FireSubscribeServiceOK, 
            CodeMethodReferenceExpression _FuncIDParser,
            CodeTypeDeclaration ctd, CodeNamespace cn
        )
        {
            OpenSource.UPnP.UPnPStateVariable usv = upnpservice.GetStateVariableObject(childNode.Name);
            // A variable the service does not know produces nothing here, though the subscribe
            // handler and its subscription call may already exist.
            if (usv == null)
                return;
            // A variable name that an earlier service already evented takes the service field name
            // as prefix, as a colliding action does.
            string _svName = childNode.Name;
            // Example: services Light and Fan both event Status. The first visit creates
            // _Status_Subscription; the second finds it and uses <FanField>_Status, which gives
            // the field _<FanField>_Status_Subscription and the event <FanField>_Status_Event.
            foreach (CodeTypeMember m in ctd.Members)
                if (m.Name == "_" + childNode.Name + "_Subscription")
                    _svName = _SField.Name + "_" + childNode.Name;
            /* Declare UPnP state variable member variable */
            CodeMemberField _svField = new CodeMemberField(typeof(OpenSource.UPnP.UPnPStateVariable), "_" + _svName + "_Subscription");
            _svField.Attributes = MemberAttributes.Private;
            _svField.InitExpression = new CodePrimitiveExpression();
            int _nref = ctd.Members.Add(_svField);

            // Generated inside the subscribe handler: this.<svField> =
            // this.<serviceField>.GetStateVariableObject("<name>"). It uses the real variable
            // name, not _svName.
            CodeAssignStatement _sAssign =
                new CodeAssignStatement(
                new CodeFieldReferenceExpression(
                new CodeThisReferenceExpression(),
                _svField.Name),
                new CodeMethodInvokeExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), _SField.Name), "GetStateVariableObject",
                new CodePrimitiveExpression(childNode.Name)));
            _FireSubscribeServiceOK.Statements.Add(_sAssign);

            // The delegate name uses the reduced service ID, so handler types stay distinct across
            // services.
            CodeTypeDelegate _del = new CodeTypeDelegate("_" + Identifier(upnpservice.ServiceID) +"_" + childNode.Name + "_Handler");
            _del.Attributes = MemberAttributes.Public;
            _del.ReturnType = new CodeTypeReference(typeof(void));
            // The delegate's parameter type is the variable's .NET type, so subscribers receive a
            // typed value rather than an object.
            _del.Parameters.Add(new CodeParameterDeclarationExpression(usv.GetNetType(), "NewValue"));
            ctd.Members.Add(_del);

            CodeMemberEvent _ev = new CodeMemberEvent();
            _ev.Attributes = MemberAttributes.Public;
            _ev.Name = _svName + "_Event";
            _ev.Type = new CodeTypeReference(_del.Name);
            ctd.Members.Add(_ev);

            CodeMemberMethod _EvAction = new CodeMemberMethod();
            // Matches ModifiedHandler(UPnPStateVariable sender, object NewValue). The generated
            // body casts NewValue to the variable's .NET type and raises the event only when it
            // has subscribers.
            _EvAction.Name = "Fire_" + _svName + "_Evented";
            _EvAction.Attributes = MemberAttributes.Private;
            _EvAction.ReturnType = new CodeTypeReference(typeof(void));
            _EvAction.Parameters.Add(new CodeParameterDeclarationExpression(typeof(OpenSource.UPnP.UPnPStateVariable), "sender"));
            CodeParameterDeclarationExpression _newvalue = new CodeParameterDeclarationExpression(typeof(System.Object),
             "NewValue");
            _EvAction.Parameters.Add(_newvalue);

            CodeConditionStatement _ifEventHandled = new CodeConditionStatement();
            _ifEventHandled.Condition = new CodeBinaryOperatorExpression(
                new CodeFieldReferenceExpression(
                new CodeThisReferenceExpression(), _ev.Name),
                CodeBinaryOperatorType.IdentityInequality,
                new CodePrimitiveExpression()
                );
            // For the functional device, the cast value goes through _ProbeEventParse first, which
            // takes and returns a string, so the generated code compiles only when the variable's
            // .NET type is string. The null check keeps this branch from emitting a call to a
            // parser that was never declared.
            if (upnpservice.ParentDevice.DeviceURN == "urn:welmeren-fr:device:FunctionalDevice:1" && _FuncIDParser != null)
            {
                _ifEventHandled.TrueStatements.Add(
                    new CodeExpressionStatement(

                    new CodeDelegateInvokeExpression(
                    new CodeFieldReferenceExpression(
                    new CodeThisReferenceExpression(), _ev.Name),
                    new CodeMethodInvokeExpression(_FuncIDParser,
                        new CodeCastExpression(usv.GetNetType(),

                    new CodeArgumentReferenceExpression(_newvalue.Name)))
                    ))
                    );
           
         }
         else
         {
                _ifEventHandled.TrueStatements.Add(
                    new CodeExpressionStatement(

                    new CodeDelegateInvokeExpression(
                    new CodeFieldReferenceExpression(
                    new CodeThisReferenceExpression(), _ev.Name),
                        new CodeCastExpression(usv.GetNetType(),
                            new CodeArgumentReferenceExpression(_newvalue.Name))
                    ))
                );
            }
            _EvAction.Statements.Add(_ifEventHandled);
            ctd.Members.Add(_EvAction);

            // Generated: this.<svField>.OnModified += new
            // ModifiedHandler(this.Fire_<svName>_Evented). It comes after the field assignment in
            // the subscribe handler, because the handler is attached to whatever object that
            // assignment just stored.
            CodeAttachEventStatement _attachSRV =
                new CodeAttachEventStatement(
                new CodeFieldReferenceExpression(
                new CodeThisReferenceExpression(),
                _svField.Name),
                "OnModified",
                new CodeObjectCreateExpression(typeof(OpenSource.UPnP.UPnPStateVariable.ModifiedHandler), new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), _EvAction.Name)));
            _FireSubscribeServiceOK.Statements.Add(_attachSRV);

        }
        /// <summary>
        /// Emits a public method for one action. Input arguments become typed parameters, passed to
        /// InvokeAsync in a UPnPArgument array. Out arguments become private UPnPArgument fields;
        /// when any exist, the method also gets a return event, a success callback that raises it,
        /// and an error callback.
        /// </summary>
        private void GenerateAction(UPnPNode un, UPnPService upnpservice,
            CodeMemberField _SField,
           CodeTypeDeclaration ctd, CodeNamespace cn)
        {
            OpenSource.UPnP.UPnPAction ac = upnpservice.GetAction(un.Name);
            if (ac == null) return;

            CodeMemberMethod _Action = new CodeMemberMethod();
            // A colliding name becomes <serviceField>_<action>, and the entry is removed so that
            // one entry prefixes exactly one action.
            bool collidingName = collidingNames.Contains(un.Name);
            if (collidingName)
            {
                _Action.Name = _SField.Name + "_" + un.Name;
                collidingNames.Remove(un.Name);
            }
            else
            {
                _Action.Name = un.Name;
            }
            _Action.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            _Action.ReturnType = new CodeTypeReference(typeof(void));
            // Every generated statement sits inside if (this.<serviceField> != null), so calling
            // the action before _FireDeviceOK has set the service does nothing and raises no
            // event.
            CodeConditionStatement _ifServiceSet = new CodeConditionStatement(
            new CodeBinaryOperatorExpression(
            new CodeEventReferenceExpression(
            new CodeThisReferenceExpression(), _SField.Name),
            CodeBinaryOperatorType.IdentityInequality,
            new CodePrimitiveExpression())
            );

            // InvokeAsync always receives the action name and the argument array; the tag and the
            // two callbacks are added after the loop only when the action has out arguments.
            CodeMethodInvokeExpression _invokeAsync = new CodeMethodInvokeExpression(
            new CodeFieldReferenceExpression(
            new CodeThisReferenceExpression(), _SField.Name),
            "InvokeAsync");
            _invokeAsync.Parameters.Add(new CodePrimitiveExpression(un.Name));

            CodeArrayCreateExpression _invokeArgs = new CodeArrayCreateExpression(typeof(OpenSource.UPnP.UPnPArgument));
            bool hasOutArguments = false;
            CodeTypeDelegate InvokeReturnHandlerDelegate = null;
            CodeMemberEvent InvokeReturnHandlerEvent = null;
            CodeMemberMethod InvokeSuccess = null;
            CodeDelegateInvokeExpression _returnEventCall = null;
            CodeMemberMethod InvokeError = null;
            // Arguments are visited in their declared order. Out arguments add delegate parameters
            // and event-call arguments in that same order, which keeps the return event's
            // signature aligned with its generated call.
            foreach (OpenSource.UPnP.UPnPArgument p in ac.Arguments)
            {                
                CodeObjectCreateExpression _argExp = new CodeObjectCreateExpression(typeof(OpenSource.UPnP.UPnPArgument),
                    new CodePrimitiveExpression(p.Name));

                // Any direction other than "out" is treated as an input.
                if (p.Direction == "out")
                {
                    // The return delegate, the event and both callbacks are built on the first out
                    // argument and reused for the rest, so each action gets at most one of each.
                    if (!hasOutArguments)
                    {
                        /* Invoke Async return value as delegates */
                        InvokeReturnHandlerDelegate = new CodeTypeDelegate("_" + Identifier(upnpservice.ServiceID) + "_" + un.Name + "_ReturnHandler");
                        InvokeReturnHandlerDelegate.Attributes = MemberAttributes.Public;
                        InvokeReturnHandlerDelegate.ReturnType = new CodeTypeReference(typeof(void));

                        // The event name uses the action's final method name, so a prefixed action
                        // gets a prefixed _Return event; the delegate name uses the service ID and
                        // the plain action name instead.
                        InvokeReturnHandlerEvent = new CodeMemberEvent();
                        InvokeReturnHandlerEvent.Attributes = MemberAttributes.Public;
                        InvokeReturnHandlerEvent.Name = _Action.Name + "_Return";
                        InvokeReturnHandlerEvent.Type = new CodeTypeReference(InvokeReturnHandlerDelegate.Name);

                        /* Declare methods to receive InvokeAsync return - WARNING ONLY ONE CALL BACK IS GENERATED*/
                        InvokeSuccess = new CodeMemberMethod();
                        // Parameters follow UPnPServiceInvokeHandler. The body only raises the
                        // _Return event when it has subscribers, with one call argument added per
                        // out argument below.
                        InvokeSuccess.Name = _Action.Name + "InvokeSuccess";
                        InvokeSuccess.Attributes = MemberAttributes.Private;
                        InvokeSuccess.ReturnType = new CodeTypeReference(typeof(void));
                        InvokeSuccess.Parameters.Add(new CodeParameterDeclarationExpression(typeof(OpenSource.UPnP.UPnPService), "sender"));
                        InvokeSuccess.Parameters.Add(new CodeParameterDeclarationExpression(typeof(System.String), "MethodName"));
                        InvokeSuccess.Parameters.Add(new CodeParameterDeclarationExpression(typeof(OpenSource.UPnP.UPnPArgument[]), "Args"));
                        InvokeSuccess.Parameters.Add(new CodeParameterDeclarationExpression(typeof(System.Object), "ReturnValue"));
                        InvokeSuccess.Parameters.Add(new CodeParameterDeclarationExpression(typeof(System.Object), "Tag"));

                        CodeConditionStatement _ifEvExist = new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodeEventReferenceExpression(new CodeThisReferenceExpression(), InvokeReturnHandlerEvent.Name), CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression()));
                        _returnEventCall = new CodeDelegateInvokeExpression(new CodeEventReferenceExpression(new CodeThisReferenceExpression(), InvokeReturnHandlerEvent.Name));
                        CodeStatement _callEv = new CodeExpressionStatement(_returnEventCall);
                        _ifEvExist.TrueStatements.Add(_callEv);
                        InvokeSuccess.Statements.Add(_ifEvExist);

                        // Parameters follow UPnPServiceInvokeErrorHandler.
                        InvokeError = new CodeMemberMethod();
                        InvokeError.Name = _Action.Name + "InvokeError";
                        InvokeError.Attributes = MemberAttributes.Private;
                        InvokeError.ReturnType = new CodeTypeReference(typeof(void));
                        InvokeError.Parameters.Add(new CodeParameterDeclarationExpression(typeof(OpenSource.UPnP.UPnPService), "sender"));
                        InvokeError.Parameters.Add(new CodeParameterDeclarationExpression(typeof(System.String), "MethodName"));
                        InvokeError.Parameters.Add(new CodeParameterDeclarationExpression(typeof(OpenSource.UPnP.UPnPArgument[]), "Args"));
                        InvokeError.Parameters.Add(new CodeParameterDeclarationExpression(typeof(OpenSource.UPnP.UPnPInvokeException), "e"));
                        InvokeError.Parameters.Add(new CodeParameterDeclarationExpression(typeof(System.Object), "Tag"));
                    }
                    hasOutArguments = true;

                    /* Modify Delegates beans signature */
                    InvokeReturnHandlerDelegate.Parameters.Add(new CodeParameterDeclarationExpression(p.RelatedStateVar.GetNetType(), p.Name));

                    /* Publish member variables for out args from InvokeAsync */
                    CodeMemberField _actionInvokeOutArgu = new CodeMemberField(typeof(OpenSource.UPnP.UPnPArgument), "_" + p.Name + "_from_" + _Action.Name);
                    // The field _<arg>_from_<method> holds the UPnPArgument object passed to
                    // InvokeAsync, so the success callback can read that same object's DataValue.
                    _actionInvokeOutArgu.Attributes = MemberAttributes.Private;
                    _actionInvokeOutArgu.InitExpression = new CodePrimitiveExpression();
                    ctd.Members.Add(_actionInvokeOutArgu);

                    /* Declare Invoke delegate's parameters*/
                    if (!p.IsReturnValue)
                    {
                        // A normal out argument is read from its field's DataValue, while the
                        // return value comes from the callback's ReturnValue parameter; both are
                        // cast to the related state variable's .NET type.
                        _returnEventCall.Parameters.Add(new CodeCastExpression(p.RelatedStateVar.GetNetType(), new CodeFieldReferenceExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), _actionInvokeOutArgu.Name), "DataValue")));
                    }
                    else
                    {
                        _returnEventCall.Parameters.Add(new CodeCastExpression(p.RelatedStateVar.GetNetType(), new CodeVariableReferenceExpression("ReturnValue")));
                    }
                    // Out arguments start with a null value. The generated
                    // this._<arg>_from_<method> = new UPnPArgument("<arg>", null) runs inside the
                    // null check before every InvokeAsync, so each call starts from a fresh
                    // object.
                    _argExp.Parameters.Add(new CodePrimitiveExpression());
                    CodeAssignStatement _Assign = new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), _actionInvokeOutArgu.Name), _argExp);
                    _ifServiceSet.TrueStatements.Add(_Assign);
                    // The return value is kept out of the argument array; it reaches the caller
                    // only through ReturnValue.
                    if (!p.IsReturnValue)
                    {
                        _invokeArgs.Initializers.Add(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), _actionInvokeOutArgu.Name));
                    }
                }
                else
                {
                    /* Primitive argument type will be used for the signature of the action */
                    CodeParameterDeclarationExpression _actionParam = new CodeParameterDeclarationExpression(p.RelatedStateVar.GetNetType(), p.Name);
                    // Input parameters are typed from the related state variable. For each one, in
                    // declared order, the generated array passes new UPnPArgument("<arg>",
                    // <param>).
                    _Action.Parameters.Add(_actionParam);

                    _argExp.Parameters.Add(new CodeArgumentReferenceExpression(_actionParam.Name));
                    _invokeArgs.Initializers.Add(_argExp);
                }
            }
            _invokeAsync.Parameters.Add(_invokeArgs);
            // The return-path members are added only here, after every out argument has extended
            // the delegate and the event call. InvokeAsync then also receives a null tag plus the
            // success and error callbacks. Without out arguments it gets only the name and the
            // array, so no result or error is reported back.
            if (hasOutArguments)
            {
                ctd.Members.Add(InvokeReturnHandlerDelegate);
                ctd.Members.Add(InvokeReturnHandlerEvent);
                ctd.Members.Add(InvokeSuccess);
                ctd.Members.Add(InvokeError);
                _invokeAsync.Parameters.Add(new CodePrimitiveExpression());
                _invokeAsync.Parameters.Add(new CodeObjectCreateExpression(typeof(OpenSource.UPnP.UPnPService.UPnPServiceInvokeHandler),
                    new CodeMethodReferenceExpression(new CodeThisReferenceExpression(),
                    InvokeSuccess.Name)
                    ));
                _invokeAsync.Parameters.Add(new CodeObjectCreateExpression(typeof(OpenSource.UPnP.UPnPService.UPnPServiceInvokeErrorHandler),
                    new CodeMethodReferenceExpression(new CodeThisReferenceExpression(),
                    InvokeError.Name)
                    ));
            }
            // The invoke goes last in the if block, so the out-argument fields are assigned before
            // the array that refers to them is built.
            _ifServiceSet.TrueStatements.Add(_invokeAsync);
            _Action.Statements.Add(_ifServiceSet);
            ctd.Members.Add(_Action);
        }

        /// <summary>
        /// Removes each listed substring wherever it appears, case-sensitively and in this order,
        /// then strips ':', '.', '-' and spaces. Example: "urn:upnp-org:serviceId:AVTransport"
        /// loses "urn" and "service", becoming ":upnp-org:Id:AVTransport", and dropping the
        /// separators leaves "upnporgIdAVTransport". Matches inside words are removed too, so
        /// "TurnOn" becomes "TOn".
        /// </summary>
        private string Identifier(string str)
        {
            str = str.Replace("urn", "");
            str = str.Replace("schemas-upnp-org", "");
            str = str.Replace("welmeren-fr", "");
            str = str.Replace("service", "");
            str = str.Replace("device", "");
            str = str.Replace(":", "");
            str = str.Replace(".", "");
            str = str.Replace("-", "");
            str = str.Replace(" ", "");
            return str;
        }
        #endregion
    }
}
