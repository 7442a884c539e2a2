namespace Bravevex.EMS.ImageCaptureTestClient.ImageCaptureRef {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ImageCaptureServiceClient : System.ServiceModel.DuplexClientBase<IImageCaptureService>, IImageCaptureService {
        
        private System.ServiceModel.ClientBase<IImageCaptureService>.BeginOperationDelegate onBeginStartDelegate;
        
        private System.ServiceModel.ClientBase<IImageCaptureService>.EndOperationDelegate onEndStartDelegate;
        
        private System.Threading.SendOrPostCallback onStartCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IImageCaptureService>.BeginOperationDelegate onBeginStartWithClientVersionDelegate;
        
        private System.ServiceModel.ClientBase<IImageCaptureService>.EndOperationDelegate onEndStartWithClientVersionDelegate;
        
        private System.Threading.SendOrPostCallback onStartWithClientVersionCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IImageCaptureService>.BeginOperationDelegate onBeginStopDelegate;
        
        private System.ServiceModel.ClientBase<IImageCaptureService>.EndOperationDelegate onEndStopDelegate;
        
        private System.Threading.SendOrPostCallback onStopCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IImageCaptureService>.BeginOperationDelegate onBeginDoesDeviceSupportVideoCaptureDelegate;
        
        private System.ServiceModel.ClientBase<IImageCaptureService>.EndOperationDelegate onEndDoesDeviceSupportVideoCaptureDelegate;
        
        private System.Threading.SendOrPostCallback onDoesDeviceSupportVideoCaptureCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IImageCaptureService>.BeginOperationDelegate onBeginStartVideoCaptureDelegate;
        
        private System.ServiceModel.ClientBase<IImageCaptureService>.EndOperationDelegate onEndStartVideoCaptureDelegate;
        
        private System.Threading.SendOrPostCallback onStartVideoCaptureCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IImageCaptureService>.BeginOperationDelegate onBeginStopVideoCaptureDelegate;
        
        private System.ServiceModel.ClientBase<IImageCaptureService>.EndOperationDelegate onEndStopVideoCaptureDelegate;
        
        private System.Threading.SendOrPostCallback onStopVideoCaptureCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IImageCaptureService>.BeginOperationDelegate onBeginPingDelegate;
        
        private System.ServiceModel.ClientBase<IImageCaptureService>.EndOperationDelegate onEndPingDelegate;
        
        private System.Threading.SendOrPostCallback onPingCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IImageCaptureService>.BeginOperationDelegate onBeginForceServiceRestartDelegate;
        
        private System.ServiceModel.ClientBase<IImageCaptureService>.EndOperationDelegate onEndForceServiceRestartDelegate;
        
        private System.Threading.SendOrPostCallback onForceServiceRestartCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IImageCaptureService>.BeginOperationDelegate onBeginTriggerClickDelegate;
        
        private System.ServiceModel.ClientBase<IImageCaptureService>.EndOperationDelegate onEndTriggerClickDelegate;
        
        private System.Threading.SendOrPostCallback onTriggerClickCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IImageCaptureService>.BeginOperationDelegate onBeginApiVersionDelegate;
        
        private System.ServiceModel.ClientBase<IImageCaptureService>.EndOperationDelegate onEndApiVersionDelegate;
        
        private System.Threading.SendOrPostCallback onApiVersionCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IImageCaptureService>.BeginOperationDelegate onBeginGetLiveServiceInstanceIdDelegate;
        
        private System.ServiceModel.ClientBase<IImageCaptureService>.EndOperationDelegate onEndGetLiveServiceInstanceIdDelegate;
        
        private System.Threading.SendOrPostCallback onGetLiveServiceInstanceIdCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IImageCaptureService>.BeginOperationDelegate onBeginSetLiveServiceInstanceIdAndTokenDelegate;
        
        private System.ServiceModel.ClientBase<IImageCaptureService>.EndOperationDelegate onEndSetLiveServiceInstanceIdAndTokenDelegate;
        
        private System.Threading.SendOrPostCallback onSetLiveServiceInstanceIdAndTokenCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IImageCaptureService>.BeginOperationDelegate onBeginSetWebEndpointBaseUrlDelegate;
        
        private System.ServiceModel.ClientBase<IImageCaptureService>.EndOperationDelegate onEndSetWebEndpointBaseUrlDelegate;
        
        private System.Threading.SendOrPostCallback onSetWebEndpointBaseUrlCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IImageCaptureService>.BeginOperationDelegate onBeginClientLastFrameCaptureToRenderDelayDelegate;
        
        private System.ServiceModel.ClientBase<IImageCaptureService>.EndOperationDelegate onEndClientLastFrameCaptureToRenderDelayDelegate;
        
        private System.Threading.SendOrPostCallback onClientLastFrameCaptureToRenderDelayCompletedDelegate;
        
        public ImageCaptureServiceClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance) {
        }
        
        public ImageCaptureServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
                base(callbackInstance, endpointConfigurationName) {
        }
        
        public ImageCaptureServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public ImageCaptureServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public ImageCaptureServiceClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress) {
        }
        
        public event System.EventHandler<StartCompletedEventArgs> StartCompleted;
        
        public event System.EventHandler<StartWithClientVersionCompletedEventArgs> StartWithClientVersionCompleted;
        
        public event System.EventHandler<StopCompletedEventArgs> StopCompleted;
        
        public event System.EventHandler<DoesDeviceSupportVideoCaptureCompletedEventArgs> DoesDeviceSupportVideoCaptureCompleted;
        
        public event System.EventHandler<StartVideoCaptureCompletedEventArgs> StartVideoCaptureCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> StopVideoCaptureCompleted;
        
        public event System.EventHandler<PingCompletedEventArgs> PingCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> ForceServiceRestartCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> TriggerClickCompleted;
        
        public event System.EventHandler<ApiVersionCompletedEventArgs> ApiVersionCompleted;
        
        public event System.EventHandler<GetLiveServiceInstanceIdCompletedEventArgs> GetLiveServiceInstanceIdCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> SetLiveServiceInstanceIdAndTokenCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> SetWebEndpointBaseUrlCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> ClientLastFrameCaptureToRenderDelayCompleted;
        
        public bool Start(CaptureDeviceType deviceType) {
            return base.Channel.Start(deviceType);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginStart(CaptureDeviceType deviceType, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginStart(deviceType, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public bool EndStart(System.IAsyncResult result) {
            return base.Channel.EndStart(result);
        }
        
        private System.IAsyncResult OnBeginStart(object[] inValues, System.AsyncCallback callback, object asyncState) {
            CaptureDeviceType deviceType = ((CaptureDeviceType)(inValues[0]));
            return this.BeginStart(deviceType, callback, asyncState);
        }
        
        private object[] OnEndStart(System.IAsyncResult result) {
            bool retVal = this.EndStart(result);
            return new object[] {
                    retVal};
        }
        
        private void OnStartCompleted(object state) {
            if ((this.StartCompleted != null)) {
                System.ServiceModel.ClientBase<IImageCaptureService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IImageCaptureService>.InvokeAsyncCompletedEventArgs)(state));
                this.StartCompleted(this, new StartCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void StartAsync(CaptureDeviceType deviceType) {
            this.StartAsync(deviceType, null);
        }
        
        public void StartAsync(CaptureDeviceType deviceType, object userState) {
            if ((this.onBeginStartDelegate == null)) {
                this.onBeginStartDelegate = new System.ServiceModel.ClientBase<IImageCaptureService>.BeginOperationDelegate(this.OnBeginStart);
            }
            if ((this.onEndStartDelegate == null)) {
                this.onEndStartDelegate = new System.ServiceModel.ClientBase<IImageCaptureService>.EndOperationDelegate(this.OnEndStart);
            }
            if ((this.onStartCompletedDelegate == null)) {
                this.onStartCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnStartCompleted);
            }
            base.InvokeAsync(this.onBeginStartDelegate, new object[] {
                        deviceType}, this.onEndStartDelegate, this.onStartCompletedDelegate, userState);
        }
        
        public bool StartWithClientVersion(CaptureDeviceType deviceType, int clientApiVersion) {
            return base.Channel.StartWithClientVersion(deviceType, clientApiVersion);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginStartWithClientVersion(CaptureDeviceType deviceType, int clientApiVersion, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginStartWithClientVersion(deviceType, clientApiVersion, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public bool EndStartWithClientVersion(System.IAsyncResult result) {
            return base.Channel.EndStartWithClientVersion(result);
        }
        
        private System.IAsyncResult OnBeginStartWithClientVersion(object[] inValues, System.AsyncCallback callback, object asyncState) {
            CaptureDeviceType deviceType = ((CaptureDeviceType)(inValues[0]));
            int clientApiVersion = ((int)(inValues[1]));
            return this.BeginStartWithClientVersion(deviceType, clientApiVersion, callback, asyncState);
        }
        
        private object[] OnEndStartWithClientVersion(System.IAsyncResult result) {
            bool retVal = this.EndStartWithClientVersion(result);
            return new object[] {
                    retVal};
        }
        
        private void OnStartWithClientVersionCompleted(object state) {
            if ((this.StartWithClientVersionCompleted != null)) {
                System.ServiceModel.ClientBase<IImageCaptureService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IImageCaptureService>.InvokeAsyncCompletedEventArgs)(state));
                this.StartWithClientVersionCompleted(this, new StartWithClientVersionCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void StartWithClientVersionAsync(CaptureDeviceType deviceType, int clientApiVersion) {
            this.StartWithClientVersionAsync(deviceType, clientApiVersion, null);
        }
        
        public void StartWithClientVersionAsync(CaptureDeviceType deviceType, int clientApiVersion, object userState) {
            if ((this.onBeginStartWithClientVersionDelegate == null)) {
                this.onBeginStartWithClientVersionDelegate = new System.ServiceModel.ClientBase<IImageCaptureService>.BeginOperationDelegate(this.OnBeginStartWithClientVersion);
            }
            if ((this.onEndStartWithClientVersionDelegate == null)) {
                this.onEndStartWithClientVersionDelegate = new System.ServiceModel.ClientBase<IImageCaptureService>.EndOperationDelegate(this.OnEndStartWithClientVersion);
            }
            if ((this.onStartWithClientVersionCompletedDelegate == null)) {
                this.onStartWithClientVersionCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnStartWithClientVersionCompleted);
            }
            base.InvokeAsync(this.onBeginStartWithClientVersionDelegate, new object[] {
                        deviceType,
                        clientApiVersion}, this.onEndStartWithClientVersionDelegate, this.onStartWithClientVersionCompletedDelegate, userState);
        }
        
        public bool Stop() {
            return base.Channel.Stop();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginStop(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginStop(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public bool EndStop(System.IAsyncResult result) {
            return base.Channel.EndStop(result);
        }
        
        private System.IAsyncResult OnBeginStop(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginStop(callback, asyncState);
        }
        
        private object[] OnEndStop(System.IAsyncResult result) {
            bool retVal = this.EndStop(result);
            return new object[] {
                    retVal};
        }
        
        private void OnStopCompleted(object state) {
            if ((this.StopCompleted != null)) {
                System.ServiceModel.ClientBase<IImageCaptureService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IImageCaptureService>.InvokeAsyncCompletedEventArgs)(state));
                this.StopCompleted(this, new StopCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void StopAsync() {
            this.StopAsync(null);
        }
        
        public void StopAsync(object userState) {
            if ((this.onBeginStopDelegate == null)) {
                this.onBeginStopDelegate = new System.ServiceModel.ClientBase<IImageCaptureService>.BeginOperationDelegate(this.OnBeginStop);
            }
            if ((this.onEndStopDelegate == null)) {
                this.onEndStopDelegate = new System.ServiceModel.ClientBase<IImageCaptureService>.EndOperationDelegate(this.OnEndStop);
            }
            if ((this.onStopCompletedDelegate == null)) {
                this.onStopCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnStopCompleted);
            }
            base.InvokeAsync(this.onBeginStopDelegate, null, this.onEndStopDelegate, this.onStopCompletedDelegate, userState);
        }
        
        public bool DoesDeviceSupportVideoCapture(CaptureDeviceType deviceType) {
            return base.Channel.DoesDeviceSupportVideoCapture(deviceType);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginDoesDeviceSupportVideoCapture(CaptureDeviceType deviceType, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginDoesDeviceSupportVideoCapture(deviceType, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public bool EndDoesDeviceSupportVideoCapture(System.IAsyncResult result) {
            return base.Channel.EndDoesDeviceSupportVideoCapture(result);
        }
        
        private System.IAsyncResult OnBeginDoesDeviceSupportVideoCapture(object[] inValues, System.AsyncCallback callback, object asyncState) {
            CaptureDeviceType deviceType = ((CaptureDeviceType)(inValues[0]));
            return this.BeginDoesDeviceSupportVideoCapture(deviceType, callback, asyncState);
        }
        
        private object[] OnEndDoesDeviceSupportVideoCapture(System.IAsyncResult result) {
            bool retVal = this.EndDoesDeviceSupportVideoCapture(result);
            return new object[] {
                    retVal};
        }
        
        private void OnDoesDeviceSupportVideoCaptureCompleted(object state) {
            if ((this.DoesDeviceSupportVideoCaptureCompleted != null)) {
                System.ServiceModel.ClientBase<IImageCaptureService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IImageCaptureService>.InvokeAsyncCompletedEventArgs)(state));
                this.DoesDeviceSupportVideoCaptureCompleted(this, new DoesDeviceSupportVideoCaptureCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void DoesDeviceSupportVideoCaptureAsync(CaptureDeviceType deviceType) {
            this.DoesDeviceSupportVideoCaptureAsync(deviceType, null);
        }
        
        public void DoesDeviceSupportVideoCaptureAsync(CaptureDeviceType deviceType, object userState) {
            if ((this.onBeginDoesDeviceSupportVideoCaptureDelegate == null)) {
                this.onBeginDoesDeviceSupportVideoCaptureDelegate = new System.ServiceModel.ClientBase<IImageCaptureService>.BeginOperationDelegate(this.OnBeginDoesDeviceSupportVideoCapture);
            }
            if ((this.onEndDoesDeviceSupportVideoCaptureDelegate == null)) {
                this.onEndDoesDeviceSupportVideoCaptureDelegate = new System.ServiceModel.ClientBase<IImageCaptureService>.EndOperationDelegate(this.OnEndDoesDeviceSupportVideoCapture);
            }
            if ((this.onDoesDeviceSupportVideoCaptureCompletedDelegate == null)) {
                this.onDoesDeviceSupportVideoCaptureCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnDoesDeviceSupportVideoCaptureCompleted);
            }
            base.InvokeAsync(this.onBeginDoesDeviceSupportVideoCaptureDelegate, new object[] {
                        deviceType}, this.onEndDoesDeviceSupportVideoCaptureDelegate, this.onDoesDeviceSupportVideoCaptureCompletedDelegate, userState);
        }
        
        public string StartVideoCapture() {
            return base.Channel.StartVideoCapture();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginStartVideoCapture(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginStartVideoCapture(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndStartVideoCapture(System.IAsyncResult result) {
            return base.Channel.EndStartVideoCapture(result);
        }
        
        private System.IAsyncResult OnBeginStartVideoCapture(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginStartVideoCapture(callback, asyncState);
        }
        
        private object[] OnEndStartVideoCapture(System.IAsyncResult result) {
            string retVal = this.EndStartVideoCapture(result);
            return new object[] {
                    retVal};
        }
        
        private void OnStartVideoCaptureCompleted(object state) {
            if ((this.StartVideoCaptureCompleted != null)) {
                System.ServiceModel.ClientBase<IImageCaptureService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IImageCaptureService>.InvokeAsyncCompletedEventArgs)(state));
                this.StartVideoCaptureCompleted(this, new StartVideoCaptureCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void StartVideoCaptureAsync() {
            this.StartVideoCaptureAsync(null);
        }
        
        public void StartVideoCaptureAsync(object userState) {
            if ((this.onBeginStartVideoCaptureDelegate == null)) {
                this.onBeginStartVideoCaptureDelegate = new System.ServiceModel.ClientBase<IImageCaptureService>.BeginOperationDelegate(this.OnBeginStartVideoCapture);
            }
            if ((this.onEndStartVideoCaptureDelegate == null)) {
                this.onEndStartVideoCaptureDelegate = new System.ServiceModel.ClientBase<IImageCaptureService>.EndOperationDelegate(this.OnEndStartVideoCapture);
            }
            if ((this.onStartVideoCaptureCompletedDelegate == null)) {
                this.onStartVideoCaptureCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnStartVideoCaptureCompleted);
            }
            base.InvokeAsync(this.onBeginStartVideoCaptureDelegate, null, this.onEndStartVideoCaptureDelegate, this.onStartVideoCaptureCompletedDelegate, userState);
        }
        
        public void StopVideoCapture() {
            base.Channel.StopVideoCapture();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginStopVideoCapture(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginStopVideoCapture(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndStopVideoCapture(System.IAsyncResult result) {
            base.Channel.EndStopVideoCapture(result);
        }
        
        private System.IAsyncResult OnBeginStopVideoCapture(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginStopVideoCapture(callback, asyncState);
        }
        
        private object[] OnEndStopVideoCapture(System.IAsyncResult result) {
            this.EndStopVideoCapture(result);
            return null;
        }
        
        private void OnStopVideoCaptureCompleted(object state) {
            if ((this.StopVideoCaptureCompleted != null)) {
                System.ServiceModel.ClientBase<IImageCaptureService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IImageCaptureService>.InvokeAsyncCompletedEventArgs)(state));
                this.StopVideoCaptureCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void StopVideoCaptureAsync() {
            this.StopVideoCaptureAsync(null);
        }
        
        public void StopVideoCaptureAsync(object userState) {
            if ((this.onBeginStopVideoCaptureDelegate == null)) {
                this.onBeginStopVideoCaptureDelegate = new System.ServiceModel.ClientBase<IImageCaptureService>.BeginOperationDelegate(this.OnBeginStopVideoCapture);
            }
            if ((this.onEndStopVideoCaptureDelegate == null)) {
                this.onEndStopVideoCaptureDelegate = new System.ServiceModel.ClientBase<IImageCaptureService>.EndOperationDelegate(this.OnEndStopVideoCapture);
            }
            if ((this.onStopVideoCaptureCompletedDelegate == null)) {
                this.onStopVideoCaptureCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnStopVideoCaptureCompleted);
            }
            base.InvokeAsync(this.onBeginStopVideoCaptureDelegate, null, this.onEndStopVideoCaptureDelegate, this.onStopVideoCaptureCompletedDelegate, userState);
        }
        
        public System.DateTime Ping() {
            return base.Channel.Ping();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginPing(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginPing(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.DateTime EndPing(System.IAsyncResult result) {
            return base.Channel.EndPing(result);
        }
        
        private System.IAsyncResult OnBeginPing(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginPing(callback, asyncState);
        }
        
        private object[] OnEndPing(System.IAsyncResult result) {
            System.DateTime retVal = this.EndPing(result);
            return new object[] {
                    retVal};
        }
        
        private void OnPingCompleted(object state) {
            if ((this.PingCompleted != null)) {
                System.ServiceModel.ClientBase<IImageCaptureService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IImageCaptureService>.InvokeAsyncCompletedEventArgs)(state));
                this.PingCompleted(this, new PingCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void PingAsync() {
            this.PingAsync(null);
        }
        
        public void PingAsync(object userState) {
            if ((this.onBeginPingDelegate == null)) {
                this.onBeginPingDelegate = new System.ServiceModel.ClientBase<IImageCaptureService>.BeginOperationDelegate(this.OnBeginPing);
            }
            if ((this.onEndPingDelegate == null)) {
                this.onEndPingDelegate = new System.ServiceModel.ClientBase<IImageCaptureService>.EndOperationDelegate(this.OnEndPing);
            }
            if ((this.onPingCompletedDelegate == null)) {
                this.onPingCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnPingCompleted);
            }
            base.InvokeAsync(this.onBeginPingDelegate, null, this.onEndPingDelegate, this.onPingCompletedDelegate, userState);
        }
        
        public void ForceServiceRestart() {
            base.Channel.ForceServiceRestart();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginForceServiceRestart(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginForceServiceRestart(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndForceServiceRestart(System.IAsyncResult result) {
            base.Channel.EndForceServiceRestart(result);
        }
        
        private System.IAsyncResult OnBeginForceServiceRestart(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginForceServiceRestart(callback, asyncState);
        }
        
        private object[] OnEndForceServiceRestart(System.IAsyncResult result) {
            this.EndForceServiceRestart(result);
            return null;
        }
        
        private void OnForceServiceRestartCompleted(object state) {
            if ((this.ForceServiceRestartCompleted != null)) {
                System.ServiceModel.ClientBase<IImageCaptureService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IImageCaptureService>.InvokeAsyncCompletedEventArgs)(state));
                this.ForceServiceRestartCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void ForceServiceRestartAsync() {
            this.ForceServiceRestartAsync(null);
        }
        
        public void ForceServiceRestartAsync(object userState) {
            if ((this.onBeginForceServiceRestartDelegate == null)) {
                this.onBeginForceServiceRestartDelegate = new System.ServiceModel.ClientBase<IImageCaptureService>.BeginOperationDelegate(this.OnBeginForceServiceRestart);
            }
            if ((this.onEndForceServiceRestartDelegate == null)) {
                this.onEndForceServiceRestartDelegate = new System.ServiceModel.ClientBase<IImageCaptureService>.EndOperationDelegate(this.OnEndForceServiceRestart);
            }
            if ((this.onForceServiceRestartCompletedDelegate == null)) {
                this.onForceServiceRestartCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnForceServiceRestartCompleted);
            }
            base.InvokeAsync(this.onBeginForceServiceRestartDelegate, null, this.onEndForceServiceRestartDelegate, this.onForceServiceRestartCompletedDelegate, userState);
        }
        
        public void TriggerClick() {
            base.Channel.TriggerClick();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginTriggerClick(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginTriggerClick(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndTriggerClick(System.IAsyncResult result) {
            base.Channel.EndTriggerClick(result);
        }
        
        private System.IAsyncResult OnBeginTriggerClick(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginTriggerClick(callback, asyncState);
        }
        
        private object[] OnEndTriggerClick(System.IAsyncResult result) {
            this.EndTriggerClick(result);
            return null;
        }
        
        private void OnTriggerClickCompleted(object state) {
            if ((this.TriggerClickCompleted != null)) {
                System.ServiceModel.ClientBase<IImageCaptureService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IImageCaptureService>.InvokeAsyncCompletedEventArgs)(state));
                this.TriggerClickCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void TriggerClickAsync() {
            this.TriggerClickAsync(null);
        }
        
        public void TriggerClickAsync(object userState) {
            if ((this.onBeginTriggerClickDelegate == null)) {
                this.onBeginTriggerClickDelegate = new System.ServiceModel.ClientBase<IImageCaptureService>.BeginOperationDelegate(this.OnBeginTriggerClick);
            }
            if ((this.onEndTriggerClickDelegate == null)) {
                this.onEndTriggerClickDelegate = new System.ServiceModel.ClientBase<IImageCaptureService>.EndOperationDelegate(this.OnEndTriggerClick);
            }
            if ((this.onTriggerClickCompletedDelegate == null)) {
                this.onTriggerClickCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnTriggerClickCompleted);
            }
            base.InvokeAsync(this.onBeginTriggerClickDelegate, null, this.onEndTriggerClickDelegate, this.onTriggerClickCompletedDelegate, userState);
        }
        
        public int ApiVersion() {
            return base.Channel.ApiVersion();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginApiVersion(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginApiVersion(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public int EndApiVersion(System.IAsyncResult result) {
            return base.Channel.EndApiVersion(result);
        }
        
        private System.IAsyncResult OnBeginApiVersion(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginApiVersion(callback, asyncState);
        }
        
        private object[] OnEndApiVersion(System.IAsyncResult result) {
            int retVal = this.EndApiVersion(result);
            return new object[] {
                    retVal};
        }
        
        private void OnApiVersionCompleted(object state) {
            if ((this.ApiVersionCompleted != null)) {
                System.ServiceModel.ClientBase<IImageCaptureService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IImageCaptureService>.InvokeAsyncCompletedEventArgs)(state));
                this.ApiVersionCompleted(this, new ApiVersionCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void ApiVersionAsync() {
            this.ApiVersionAsync(null);
        }
        
        public void ApiVersionAsync(object userState) {
            if ((this.onBeginApiVersionDelegate == null)) {
                this.onBeginApiVersionDelegate = new System.ServiceModel.ClientBase<IImageCaptureService>.BeginOperationDelegate(this.OnBeginApiVersion);
            }
            if ((this.onEndApiVersionDelegate == null)) {
                this.onEndApiVersionDelegate = new System.ServiceModel.ClientBase<IImageCaptureService>.EndOperationDelegate(this.OnEndApiVersion);
            }
            if ((this.onApiVersionCompletedDelegate == null)) {
                this.onApiVersionCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnApiVersionCompleted);
            }
            base.InvokeAsync(this.onBeginApiVersionDelegate, null, this.onEndApiVersionDelegate, this.onApiVersionCompletedDelegate, userState);
        }
        
        public int GetLiveServiceInstanceId() {
            return base.Channel.GetLiveServiceInstanceId();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetLiveServiceInstanceId(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetLiveServiceInstanceId(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public int EndGetLiveServiceInstanceId(System.IAsyncResult result) {
            return base.Channel.EndGetLiveServiceInstanceId(result);
        }
        
        private System.IAsyncResult OnBeginGetLiveServiceInstanceId(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginGetLiveServiceInstanceId(callback, asyncState);
        }
        
        private object[] OnEndGetLiveServiceInstanceId(System.IAsyncResult result) {
            int retVal = this.EndGetLiveServiceInstanceId(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetLiveServiceInstanceIdCompleted(object state) {
            if ((this.GetLiveServiceInstanceIdCompleted != null)) {
                System.ServiceModel.ClientBase<IImageCaptureService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IImageCaptureService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetLiveServiceInstanceIdCompleted(this, new GetLiveServiceInstanceIdCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetLiveServiceInstanceIdAsync() {
            this.GetLiveServiceInstanceIdAsync(null);
        }
        
        public void GetLiveServiceInstanceIdAsync(object userState) {
            if ((this.onBeginGetLiveServiceInstanceIdDelegate == null)) {
                this.onBeginGetLiveServiceInstanceIdDelegate = new System.ServiceModel.ClientBase<IImageCaptureService>.BeginOperationDelegate(this.OnBeginGetLiveServiceInstanceId);
            }
            if ((this.onEndGetLiveServiceInstanceIdDelegate == null)) {
                this.onEndGetLiveServiceInstanceIdDelegate = new System.ServiceModel.ClientBase<IImageCaptureService>.EndOperationDelegate(this.OnEndGetLiveServiceInstanceId);
            }
            if ((this.onGetLiveServiceInstanceIdCompletedDelegate == null)) {
                this.onGetLiveServiceInstanceIdCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetLiveServiceInstanceIdCompleted);
            }
            base.InvokeAsync(this.onBeginGetLiveServiceInstanceIdDelegate, null, this.onEndGetLiveServiceInstanceIdDelegate, this.onGetLiveServiceInstanceIdCompletedDelegate, userState);
        }
        
        public void SetLiveServiceInstanceIdAndToken(int id, System.Guid token) {
            base.Channel.SetLiveServiceInstanceIdAndToken(id, token);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSetLiveServiceInstanceIdAndToken(int id, System.Guid token, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSetLiveServiceInstanceIdAndToken(id, token, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndSetLiveServiceInstanceIdAndToken(System.IAsyncResult result) {
            base.Channel.EndSetLiveServiceInstanceIdAndToken(result);
        }
        
        private System.IAsyncResult OnBeginSetLiveServiceInstanceIdAndToken(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int id = ((int)(inValues[0]));
            System.Guid token = ((System.Guid)(inValues[1]));
            return this.BeginSetLiveServiceInstanceIdAndToken(id, token, callback, asyncState);
        }
        
        private object[] OnEndSetLiveServiceInstanceIdAndToken(System.IAsyncResult result) {
            this.EndSetLiveServiceInstanceIdAndToken(result);
            return null;
        }
        
        private void OnSetLiveServiceInstanceIdAndTokenCompleted(object state) {
            if ((this.SetLiveServiceInstanceIdAndTokenCompleted != null)) {
                System.ServiceModel.ClientBase<IImageCaptureService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IImageCaptureService>.InvokeAsyncCompletedEventArgs)(state));
                this.SetLiveServiceInstanceIdAndTokenCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void SetLiveServiceInstanceIdAndTokenAsync(int id, System.Guid token) {
            this.SetLiveServiceInstanceIdAndTokenAsync(id, token, null);
        }
        
        public void SetLiveServiceInstanceIdAndTokenAsync(int id, System.Guid token, object userState) {
            if ((this.onBeginSetLiveServiceInstanceIdAndTokenDelegate == null)) {
                this.onBeginSetLiveServiceInstanceIdAndTokenDelegate = new System.ServiceModel.ClientBase<IImageCaptureService>.BeginOperationDelegate(this.OnBeginSetLiveServiceInstanceIdAndToken);
            }
            if ((this.onEndSetLiveServiceInstanceIdAndTokenDelegate == null)) {
                this.onEndSetLiveServiceInstanceIdAndTokenDelegate = new System.ServiceModel.ClientBase<IImageCaptureService>.EndOperationDelegate(this.OnEndSetLiveServiceInstanceIdAndToken);
            }
            if ((this.onSetLiveServiceInstanceIdAndTokenCompletedDelegate == null)) {
                this.onSetLiveServiceInstanceIdAndTokenCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSetLiveServiceInstanceIdAndTokenCompleted);
            }
            base.InvokeAsync(this.onBeginSetLiveServiceInstanceIdAndTokenDelegate, new object[] {
                        id,
                        token}, this.onEndSetLiveServiceInstanceIdAndTokenDelegate, this.onSetLiveServiceInstanceIdAndTokenCompletedDelegate, userState);
        }
        
        public void SetWebEndpointBaseUrl(EMSInstanceName instance, string url) {
            base.Channel.SetWebEndpointBaseUrl(instance, url);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSetWebEndpointBaseUrl(EMSInstanceName instance, string url, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSetWebEndpointBaseUrl(instance, url, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndSetWebEndpointBaseUrl(System.IAsyncResult result) {
            base.Channel.EndSetWebEndpointBaseUrl(result);
        }
        
        private System.IAsyncResult OnBeginSetWebEndpointBaseUrl(object[] inValues, System.AsyncCallback callback, object asyncState) {
            EMSInstanceName instance = ((EMSInstanceName)(inValues[0]));
            string url = ((string)(inValues[1]));
            return this.BeginSetWebEndpointBaseUrl(instance, url, callback, asyncState);
        }
        
        private object[] OnEndSetWebEndpointBaseUrl(System.IAsyncResult result) {
            this.EndSetWebEndpointBaseUrl(result);
            return null;
        }
        
        private void OnSetWebEndpointBaseUrlCompleted(object state) {
            if ((this.SetWebEndpointBaseUrlCompleted != null)) {
                System.ServiceModel.ClientBase<IImageCaptureService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IImageCaptureService>.InvokeAsyncCompletedEventArgs)(state));
                this.SetWebEndpointBaseUrlCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void SetWebEndpointBaseUrlAsync(EMSInstanceName instance, string url) {
            this.SetWebEndpointBaseUrlAsync(instance, url, null);
        }
        
        public void SetWebEndpointBaseUrlAsync(EMSInstanceName instance, string url, object userState) {
            if ((this.onBeginSetWebEndpointBaseUrlDelegate == null)) {
                this.onBeginSetWebEndpointBaseUrlDelegate = new System.ServiceModel.ClientBase<IImageCaptureService>.BeginOperationDelegate(this.OnBeginSetWebEndpointBaseUrl);
            }
            if ((this.onEndSetWebEndpointBaseUrlDelegate == null)) {
                this.onEndSetWebEndpointBaseUrlDelegate = new System.ServiceModel.ClientBase<IImageCaptureService>.EndOperationDelegate(this.OnEndSetWebEndpointBaseUrl);
            }
            if ((this.onSetWebEndpointBaseUrlCompletedDelegate == null)) {
                this.onSetWebEndpointBaseUrlCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSetWebEndpointBaseUrlCompleted);
            }
            base.InvokeAsync(this.onBeginSetWebEndpointBaseUrlDelegate, new object[] {
                        instance,
                        url}, this.onEndSetWebEndpointBaseUrlDelegate, this.onSetWebEndpointBaseUrlCompletedDelegate, userState);
        }
        
        public void ClientLastFrameCaptureToRenderDelay(System.TimeSpan frameDelay) {
            base.Channel.ClientLastFrameCaptureToRenderDelay(frameDelay);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginClientLastFrameCaptureToRenderDelay(System.TimeSpan frameDelay, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginClientLastFrameCaptureToRenderDelay(frameDelay, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndClientLastFrameCaptureToRenderDelay(System.IAsyncResult result) {
            base.Channel.EndClientLastFrameCaptureToRenderDelay(result);
        }
        
        private System.IAsyncResult OnBeginClientLastFrameCaptureToRenderDelay(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.TimeSpan frameDelay = ((System.TimeSpan)(inValues[0]));
            return this.BeginClientLastFrameCaptureToRenderDelay(frameDelay, callback, asyncState);
        }
        
        private object[] OnEndClientLastFrameCaptureToRenderDelay(System.IAsyncResult result) {
            this.EndClientLastFrameCaptureToRenderDelay(result);
            return null;
        }
        
        private void OnClientLastFrameCaptureToRenderDelayCompleted(object state) {
            if ((this.ClientLastFrameCaptureToRenderDelayCompleted != null)) {
                System.ServiceModel.ClientBase<IImageCaptureService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IImageCaptureService>.InvokeAsyncCompletedEventArgs)(state));
                this.ClientLastFrameCaptureToRenderDelayCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void ClientLastFrameCaptureToRenderDelayAsync(System.TimeSpan frameDelay) {
            this.ClientLastFrameCaptureToRenderDelayAsync(frameDelay, null);
        }
        
        public void ClientLastFrameCaptureToRenderDelayAsync(System.TimeSpan frameDelay, object userState) {
            if ((this.onBeginClientLastFrameCaptureToRenderDelayDelegate == null)) {
                this.onBeginClientLastFrameCaptureToRenderDelayDelegate = new System.ServiceModel.ClientBase<IImageCaptureService>.BeginOperationDelegate(this.OnBeginClientLastFrameCaptureToRenderDelay);
            }
            if ((this.onEndClientLastFrameCaptureToRenderDelayDelegate == null)) {
                this.onEndClientLastFrameCaptureToRenderDelayDelegate = new System.ServiceModel.ClientBase<IImageCaptureService>.EndOperationDelegate(this.OnEndClientLastFrameCaptureToRenderDelay);
            }
            if ((this.onClientLastFrameCaptureToRenderDelayCompletedDelegate == null)) {
                this.onClientLastFrameCaptureToRenderDelayCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnClientLastFrameCaptureToRenderDelayCompleted);
            }
            base.InvokeAsync(this.onBeginClientLastFrameCaptureToRenderDelayDelegate, new object[] {
                        frameDelay}, this.onEndClientLastFrameCaptureToRenderDelayDelegate, this.onClientLastFrameCaptureToRenderDelayCompletedDelegate, userState);
        }
    }
}
