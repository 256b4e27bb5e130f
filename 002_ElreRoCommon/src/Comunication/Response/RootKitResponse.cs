/*
 * Inherits every OnDemandResponse member and adds none of its own.
 */
namespace ElreRo.Common.Comunication.Response
{
    public class RootKitResponse: OnDemandResponse
    {
    }
}
