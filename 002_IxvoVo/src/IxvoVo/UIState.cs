namespace IxvoVo
{
    /// <summary>
    /// Implicit ordinals run from Initial = 0 to PostInit = 25, and inserting a state in the
    /// middle renumbers every later one.
    /// </summary>
    public enum UIState
    {
        Initial,
        ClientChoice,
        TutorialBeforeDiscovery,
        Discovery,
        DiscoveryWithMenu,
        EnterExperienceCode,
        UseIPInProperties,
        AutoConnectToIPInProperties,
        Running,
        RunningWithMenu,
        UserProfile,
        StagesAndViewpoints,
        Participants,
        Tutorial,
        IntendToQuit,
        SimpleCalibration,
        AnchorCalibration,
        CalibratingSimpleOnly,
        CalibratingWithAnchors,
        CalibratingWithTutorial,
        ChoosingFile,
        RunningBeforeCalibrating,
        HelpVideoChoices,
        PlayVideo,
        OverviewMap,
        PostInit
    }
}
