using fr_ixvitor_evremex_model;

namespace evremex_csharp_model
{
    public interface IModels { }

    public interface IEvents { }

    public interface IMetaModels { }

    public interface ITasks { }

    public interface IDetect { }

    /// <summary>
    /// A process deduction strategy: the generator the server runs and its inputs.
    /// </summary>
    public interface ProcessStrategy
    {
        processGeneratorInstance getProcessGeneratorInstance();

        property[] getSpecificInputs();
    }
}
