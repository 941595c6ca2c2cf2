/*
 * Exception type that signals a print queue could not be found.
 */
using System;

namespace valvalio
{
    public class PrintQueueNotFoundException: Exception
    {
        public PrintQueueNotFoundException()
        { }
    }
}
