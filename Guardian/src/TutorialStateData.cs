/*
 * Serializable holder for the tutorial's progress and for the flags that switch individual
 * controls and display elements on or off. The parameterless constructor leaves every field at its
 * default, which XmlSerializer relies on to rebuild the object. The copy constructor makes a
 * separate instance from an existing one.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace Guardian
{
// Class containing the game's state to save
[Serializable()]
public class TutorialStateData
{
    // Tutorial state
    public TutorialGameState TutorialState;
    public TutorialGameState TargetTutorialState;
    public Vector2 TargetPosition;
    public int PlanetHits;
    public bool Waiting;
    public bool DrawSatellite;
    public bool DrawTarget;
    public bool TutorialMode;
    public bool DrawHud;
    public bool AllowTargetMove;
    public bool AllowPrimaryFire;
    public bool AllowSecondaryFire;
    public bool AllowTractorBeam;
    public bool AllowInventory;
    public bool AllowPrimarySelect;
    public bool AllowSecondarySelect;
    
    // Construction
    public TutorialStateData()
    {
    }
    
    // Copy construction
    public TutorialStateData(TutorialStateData state)
    {
        // Copy data
        TutorialState = state.TutorialState;
        // The bool, int and Vector2 fields are copied by value. A field added to the class must
        // also be added here, or copies will leave it at its default. A null argument throws at
        // the first read.
        TargetTutorialState = state.TargetTutorialState;
        DrawSatellite = state.DrawSatellite;
        DrawTarget = state.DrawTarget;
        TargetPosition = state.TargetPosition;
        PlanetHits = state.PlanetHits;
        Waiting = state.Waiting;
        TutorialMode = state.TutorialMode;
        DrawHud = state.DrawHud;
        AllowTargetMove = state.AllowTargetMove;
        AllowPrimaryFire = state.AllowPrimaryFire;
        AllowSecondaryFire = state.AllowSecondaryFire;
        AllowTractorBeam = state.AllowTractorBeam;
        AllowInventory = state.AllowInventory;
        AllowPrimarySelect = state.AllowPrimarySelect;
        AllowSecondarySelect = state.AllowSecondarySelect;
    }
}
}
