namespace DalveTo.FonSessionService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="https://finanzonline.bmf.gv.at/fon/ws/session", ConfigurationName="FonSessionService.sessionServicePort")]
    internal interface sessionServicePort {
        
        [System.ServiceModel.OperationContractAttribute(Action="login", ReplyAction="*")]
        loginResponse login(loginRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="logout", ReplyAction="*")]
        logoutResponse logout(logoutRequest request);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="loginRequest", WrapperNamespace="https://finanzonline.bmf.gv.at/fon/ws/session", IsWrapped=true)]
    internal class loginRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://finanzonline.bmf.gv.at/fon/ws/session", Order=0)]
        public string tid;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://finanzonline.bmf.gv.at/fon/ws/session", Order=1)]
        public string benid;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://finanzonline.bmf.gv.at/fon/ws/session", Order=2)]
        public string pin;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://finanzonline.bmf.gv.at/fon/ws/session", Order=3)]
        public string herstellerid;
        
        public loginRequest() {
        }
        
        public loginRequest(string tid, string benid, string pin, string herstellerid) {
            this.tid = tid;
            this.benid = benid;
            this.pin = pin;
            this.herstellerid = herstellerid;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="loginResponse", WrapperNamespace="https://finanzonline.bmf.gv.at/fon/ws/session", IsWrapped=true)]
    internal class loginResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://finanzonline.bmf.gv.at/fon/ws/session", Order=0)]
        public string id;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://finanzonline.bmf.gv.at/fon/ws/session", Order=1)]
        public int rc;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://finanzonline.bmf.gv.at/fon/ws/session", Order=2)]
        public string msg;
        
        public loginResponse() {
        }
        
        public loginResponse(string id, int rc, string msg) {
            this.id = id;
            this.rc = rc;
            this.msg = msg;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="logoutRequest", WrapperNamespace="https://finanzonline.bmf.gv.at/fon/ws/session", IsWrapped=true)]
    internal class logoutRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://finanzonline.bmf.gv.at/fon/ws/session", Order=0)]
        public string tid;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://finanzonline.bmf.gv.at/fon/ws/session", Order=1)]
        public string benid;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://finanzonline.bmf.gv.at/fon/ws/session", Order=2)]
        public string id;
        
        public logoutRequest() {
        }
        
        public logoutRequest(string tid, string benid, string id) {
            this.tid = tid;
            this.benid = benid;
            this.id = id;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="logoutResponse", WrapperNamespace="https://finanzonline.bmf.gv.at/fon/ws/session", IsWrapped=true)]
    internal class logoutResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://finanzonline.bmf.gv.at/fon/ws/session", Order=0)]
        public int rc;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://finanzonline.bmf.gv.at/fon/ws/session", Order=1)]
        public string msg;
        
        public logoutResponse() {
        }
        
        public logoutResponse(int rc, string msg) {
            this.rc = rc;
            this.msg = msg;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    internal class sessionServicePortClient : System.ServiceModel.ClientBase<sessionServicePort>, sessionServicePort {
        
        public sessionServicePortClient() {
        }
        
        public sessionServicePortClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public sessionServicePortClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public sessionServicePortClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public sessionServicePortClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        loginResponse sessionServicePort.login(loginRequest request) {
            return base.Channel.login(request);
        }
        
        public string login(string tid, string benid, string pin, string herstellerid, out int rc, out string msg) {
            loginRequest inValue = new loginRequest();
            inValue.tid = tid;
            inValue.benid = benid;
            inValue.pin = pin;
            inValue.herstellerid = herstellerid;
            loginResponse retVal = ((sessionServicePort)(this)).login(inValue);
            rc = retVal.rc;
            msg = retVal.msg;
            return retVal.id;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        logoutResponse sessionServicePort.logout(logoutRequest request) {
            return base.Channel.logout(request);
        }
        
        public int logout(string tid, string benid, string id, out string msg) {
            logoutRequest inValue = new logoutRequest();
            inValue.tid = tid;
            inValue.benid = benid;
            inValue.id = id;
            logoutResponse retVal = ((sessionServicePort)(this)).logout(inValue);
            msg = retVal.msg;
            return retVal.rc;
        }
    }
}
