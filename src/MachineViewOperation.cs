/*
 * Base for operations that act on a machine view; Config reads the view's machine configuration
 * and returns null when no view was given.
 */
using UnityEngine;
using Engine;

public abstract class MachineViewOperation : MachineOperation
{    
    public MachineViewOperation(SimpleMachineView view)
    {
        View = view;
    }

    public SimpleMachineView View { get; private set; }
    
    public SlotConfig Config
    {
        get
        {
            if (View == null) return null;
            return View.Machine.Config;
        }
    }
}
