using System;
using System.CodeDom;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Ralsalio.Ipc
{
    /// <summary>
    /// Lets a service contract carry SecureString parameters: on both ends every operation's data
    /// contract serializer maps a SecureString to a data contract holding its text and back.
    /// Meant for the local named pipes only; what the text holds is up to the caller (the
    /// credentials sent are DPAPI-protected already).
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public sealed class SecureStringSurrogateAttribute : Attribute, IContractBehavior, IDataContractSurrogate
    {
        [DataContract(Name = "SecureText", Namespace = "http://schemas.ralsalio.example/ipc")]
        internal class SecureText
        {
            [DataMember]
            public string Text { get; set; }
        }

        #region IContractBehavior

        public void AddBindingParameters(ContractDescription ContractDescription, ServiceEndpoint Endpoint, BindingParameterCollection BindingParameters) { }

        public void ApplyClientBehavior(ContractDescription ContractDescription, ServiceEndpoint Endpoint, ClientRuntime ClientRuntime)
        {
            UseSurrogate(ContractDescription);
        }

        public void ApplyDispatchBehavior(ContractDescription ContractDescription, ServiceEndpoint Endpoint, DispatchRuntime DispatchRuntime)
        {
            UseSurrogate(ContractDescription);
        }

        public void Validate(ContractDescription ContractDescription, ServiceEndpoint Endpoint) { }

        /// <summary>
        /// Contract behaviours are applied before operation behaviours, so the serializers the
        /// operation behaviours build already use the surrogate.
        /// </summary>
        private void UseSurrogate(ContractDescription ContractDescription)
        {
            foreach (OperationDescription Operation in ContractDescription.Operations)
            {
                DataContractSerializerOperationBehavior Behavior = Operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
                if (Behavior != null)
                {
                    Behavior.DataContractSurrogate = this;
                }
            }
        }

        #endregion

        #region IDataContractSurrogate

        public Type GetDataContractType(Type Type)
        {
            return typeof(SecureString).IsAssignableFrom(Type) ? typeof(SecureText) : Type;
        }

        public object GetObjectToSerialize(object Object, Type TargetType)
        {
            SecureString Secure = Object as SecureString;
            return Secure == null ? Object : new SecureText() { Text = Util.ToUnsecureString(Secure) };
        }

        public object GetDeserializedObject(object Object, Type TargetType)
        {
            SecureText Text = Object as SecureText;
            return Text == null ? Object : Util.ToSecureString(Text.Text ?? "");
        }

        public object GetCustomDataToExport(MemberInfo MemberInfo, Type DataContractType) { return null; }

        public object GetCustomDataToExport(Type ClrType, Type DataContractType) { return null; }

        public void GetKnownCustomDataTypes(Collection<Type> CustomDataTypes) { }

        public Type GetReferencedTypeOnImport(string TypeName, string TypeNamespace, object CustomData) { return null; }

        public CodeTypeDeclaration ProcessImportedType(CodeTypeDeclaration TypeDeclaration, CodeCompileUnit CompileUnit) { return TypeDeclaration; }

        #endregion
    }
}
