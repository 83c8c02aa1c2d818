/*
 * Pairs a display name with a list of Route entries; ToString returns only the name, and the given
 * list is stored as passed.
 */
using System.Collections.Generic;

namespace SolmeRex
{
    class CustomRoute
    {
        public string Name;
        public List<Route> Routes;

        public CustomRoute(string name, List<Route> routes)
        {
            Name = name;
            Routes = routes;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
