/*
 * Turns a received pipe message string into reply bytes.
 */
namespace CalriRen.NPipe;

public interface INPipeMessageHandler
{
    byte[] ProcMessage(string message);
}
