/*
 * Declares incident queries, each capped by a count; the cutoff time is passed by reference.
 */
using System;
using com.melsabex.isengard.messageprimitives.service;

namespace com.melsabex.apm.spec.tess.beans.bizevents
{
    public interface IBizEventsLibrary : IMessageService
    {
        Incident[] getOpenIncidents(int maxIncidents);
        Incident[] getIncidentsModifiedAfter(ref DateTime dt, int maxIncidents);
    }
}
