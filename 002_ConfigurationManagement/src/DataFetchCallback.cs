/*
 * Declares a callback that receives an error together with an object result.
 */
using System;

namespace Configuration.Management
{
    public delegate void DataFetchCallback(Exception e, object o);
}
