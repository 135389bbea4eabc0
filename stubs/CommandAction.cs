// Stand-in for the LORVIVIO.Editor command-action base, which cannot be had.
using System.Linq;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Turns the parameter a host's command is given into the parameter the action works on.
    /// </summary>
    public delegate T ParameterResolverDelegate<T>(object commandParameter);

    /// <summary>
    /// An action that a host runs with a command parameter and the services it hands in.
    /// </summary>
    public abstract class CommandAction<T>
    {
        private readonly ParameterResolverDelegate<T> _resolver;

        private object[] _services = new object[0];

        protected CommandAction(ParameterResolverDelegate<T> resolver)
        {
            _resolver = resolver;
        }

        public virtual bool CanExecute(T commandParameter)
        {
            return true;
        }

        public abstract void Execute(T commandParameter);

        /// <summary>
        /// Resolves the command parameter and executes the action when it can execute with it.
        /// </summary>
        /// <returns>
        /// True if the action was executed; otherwise, false.
        /// </returns>
        public bool Run(object commandParameter, params object[] services)
        {
            T parameter = _resolver(commandParameter);
            if (!CanExecute(parameter))
            {
                return false;
            }

            _services = services;
            Execute(parameter);
            return true;
        }

        /// <summary>
        /// Gets the first of the services handed in that is of the specified type, or null.
        /// </summary>
        protected TService GetService<TService>() where TService : class
        {
            return _services.OfType<TService>().FirstOrDefault();
        }
    }
}
