using System.IO;
using System.ServiceModel;
using log4net.ObjectRenderer;

namespace Tortador.Logging
{
    /// <summary>
    /// Renders a FaultException with its fault code, action and, for FaultException&lt;T&gt;,
    /// its detail, ahead of the exception text.
    /// </summary>
    public class FaultExceptionRenderer : IObjectRenderer
    {
        public void RenderObject(RendererMap rendererMap, object obj, TextWriter writer)
        {
            var fault = (FaultException)obj;
            writer.Write("FaultCode: {0}; Action: {1}", fault.Code == null ? null : fault.Code.Name, fault.Action);

            var detail = obj.GetType().GetProperty("Detail");
            if (detail != null)
            {
                writer.Write("; Detail: ");
                rendererMap.FindAndRender(detail.GetValue(obj, null), writer);
            }
            writer.WriteLine();
            writer.Write(fault.ToString());
        }
    }
}
