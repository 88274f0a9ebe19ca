/*
 * Duplex callback through which the agent service pushes one-way search progress.
 */
using System.ServiceModel;

namespace Configuration.Model
{
    public interface ISearchCallback
    {
        [OperationContract(IsOneWay = true)]
        void SearchProgress(SearchProgress progress );
    }
}
