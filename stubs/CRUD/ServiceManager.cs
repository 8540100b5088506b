// Stand-in for the CRUD service manager (CRUD.Core.Implementations): the loaded models' executors by
// model name.
using CRUD.Core.Definitions;

namespace CRUD.Core.Implementations
{
    public class CRUDServiceManager : ICRUDServiceManager
    {
        private readonly Dictionary<string, ICRUDCommandExecutor> _services = [];

        public void Register(string modelName, ICRUDCommandExecutor executor)
        {
            _services[modelName] = executor;
        }

        public ICRUDCommandExecutor GetService(string modelName)
        {
            return modelName != null && _services.TryGetValue(modelName, out var executor) ? executor : null;
        }
    }
}
