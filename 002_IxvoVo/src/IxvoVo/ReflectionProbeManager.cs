namespace IxvoVo
{
    public static class ReflectionProbeManager
    {
        /// <summary>
        /// Most environment probes built at once; requests over it wait in
        /// EntityManager.lastReflectionProbesRequested.
        /// </summary>
        public const int MAX_NUM_ENVIRONMENT_PROBES = 4;
    }
}
