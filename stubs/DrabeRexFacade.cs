// Stand-in for the DrabeRex telemetry service: it prints the event instead of sending it.
using System;

namespace DrabeRex
{
    public static class DrabeRexFacade
    {
        public static void AddLocalEventTelemetry(string category, string eventName, string value = null)
        {
            Console.WriteLine("Telemetry: " + category + " " + eventName + (value == null ? "" : " " + value));
        }
    }
}
