/*
 * An abstract command base that adds nothing to UMXCommand beyond a protected parameterless
 * constructor.
 */
namespace Zenrovik.CyneZa.Runtime {
  /// <summary>
  /// A MultiModelerCommand is similar to a base command, but execute on all modeler objects.
  /// </summary>
  public abstract class UMXMultiModelerCommandBase : UMXCommand
  {
    protected UMXMultiModelerCommandBase()
      : base()
    {
    }
  }
}
