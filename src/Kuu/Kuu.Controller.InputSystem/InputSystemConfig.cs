// One rebind as the save keeps it: which binding of which action, and its override path.
using System;

namespace Kuu.Controller.InputSystem
{
    public interface IInputSystemConfig
    {
        string ActionName { get; }
        string BindingId { get; }
        string Path { get; }
        string OverridePath { get; }
    }

    [Serializable]
    public class InputSystemConfig : IInputSystemConfig
    {
        public string mActionName;
        public string mBindingId;    // InputBinding.id
        public string mPath;         // the binding's default path (finds it again when the id is unknown)
        public string mOverridePath; // null or empty: the default path

        public InputSystemConfig() { }

        public InputSystemConfig(IInputSystemConfig src)
        {
            mActionName = src.ActionName;
            mBindingId = src.BindingId;
            mPath = src.Path;
            mOverridePath = src.OverridePath;
        }

        string IInputSystemConfig.ActionName => mActionName;
        string IInputSystemConfig.BindingId => mBindingId;
        string IInputSystemConfig.Path => mPath;
        string IInputSystemConfig.OverridePath => mOverridePath;
    }
}
