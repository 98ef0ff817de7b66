/*
 * Declares the macro-event callback and a contract for processing a message code with an optional
 * body.
 */
namespace SelreNix.Core.Client
{
    public delegate void MacroEventHandler(object sender, MacroEventArgs args);

    public interface IMessageHandler
    {
        void ProcessMessage(MessageCode msgCode, string body = null);
        
    }
}
