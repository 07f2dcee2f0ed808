// Stand-in for the framework's IValueDistributor (VALTABEX.Project.Extensions.Connectivity.Interfaces): hands a
// changed value on to its subscribers.
using System;
using System.Collections.Generic;
using VALTABEX.Project.Extensions.Connectivity.Enums;

namespace VALTABEX.Project.Extensions.Connectivity.Interfaces
{
  public interface IValueDistributor
  {
    /// <summary>
    /// Must return at once: it is called while the caller holds the value's lock.
    /// </summary>
    void DispatchValueAsync(IEnumerable<string> subscriberLocations, string tag, object value, DateTime timeStamp, ValueQuality quality);
  }
}
