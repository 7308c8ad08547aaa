// Namespaces that files import with a using directive but that hold no types of their own here.
// A using directive only resolves against a namespace the compilation declares, and an empty
// declaration is enough for that.
namespace Engine.Buffs { }
namespace Engine.Machine { }
namespace Engine.Game { }
namespace Engine.Graphics { }
namespace Engine.Input { }
namespace Engine.Interface { }
namespace Engine.Prediction { }
namespace Engine.Views { }
namespace Engine.Impl.SlotMachineVariation { }
namespace DataUtils { }
namespace TranslationTools { }
namespace Hydra.HyperCore.StateMachine { }
