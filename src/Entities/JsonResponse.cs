/*
 * Carries a single status string, serialized as the handler's JSON reply.
 */
namespace CYSALIN.SPEventReceiverManager.Entities
{
    public class JsonResponse
    {
        public string status;
    }
}
