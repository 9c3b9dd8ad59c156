using System;
using System.Collections.Generic;
using System.Linq;

namespace PAAServices
{
    public abstract class UpdateBase
    {
        internal const string VersionKey = "_UpdateVersion";

        protected abstract string Description { get; }

        protected abstract int VersionNumber { get; }

        protected abstract void Run();

        /// <summary>
        /// Called by the web application when it starts: runs the steps newer than the recorded
        /// version, in order, and returns the descriptions of those that ran.
        /// </summary>
        public static List<string> RunUpdates()
        {
            var gravada = ObjectPressister.DeSerializeModel<string>(VersionKey);
            var versao = gravada == null ? 0 : int.Parse(gravada);
            var passos = typeof(UpdateBase).Assembly.GetTypes()
                .Where(x => x.IsSubclassOf(typeof(UpdateBase)) && x.IsAbstract == false)
                .Select(x => (UpdateBase)Activator.CreateInstance(x))
                .Where(x => x.VersionNumber > versao)
                .OrderBy(x => x.VersionNumber);
            var corridas = new List<string>();
            foreach (var passo in passos)
            {
                passo.Run();
                // Recorded after each step, so a step cut short runs again at the next start.
                ObjectPressister.SerializeModel(passo.VersionNumber.ToString(), VersionKey);
                corridas.Add(passo.Description);
            }
            return corridas;
        }
    }
}
