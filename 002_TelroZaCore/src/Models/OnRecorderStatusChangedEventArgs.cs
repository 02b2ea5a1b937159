/*
 * Declares a callback that takes no arguments and returns nothing, so subscribers receive no
 * status data in the call.
 */
namespace TelroZa.Core.Models;

public delegate void OnRecorderStatusChangedEventHandler();
