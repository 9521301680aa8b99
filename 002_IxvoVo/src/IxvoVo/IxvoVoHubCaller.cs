/*
 * Callback contract for a hub request: error takes a message, result takes a list of Experience
 * items, and singleResult takes one.
 */
using System.Collections.Generic;

namespace IxvoVo
{
    public interface IxvoVoHubCaller
    {
        void error(string error);
        void result(List<Experience> experiences);
        void singleResult(Experience experience);
    }
}
