/*
 * Empty unwrapped message contract for the Delete reply, whose body stays empty.
 */
using System.ServiceModel;

namespace Add.WSResourceTransfer
{
    [MessageContract(IsWrapped = false)]
    public class DeleteResponse
    {
    }
}
