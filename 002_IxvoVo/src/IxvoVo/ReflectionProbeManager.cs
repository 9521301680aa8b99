namespace IxvoVo
{
    public static class ReflectionProbeManager
    {
        /// <summary>
        /// Probes are built one at a time (one slot, as in EntityManager.renderReflectionProbe and
        /// updateReflectionProbe); requests over it wait in EntityManager.lastReflectionProbesRequested.
        /// </summary>
        public const int MAX_NUM_ENVIRONMENT_PROBES = 1;
    }
}
