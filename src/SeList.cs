/// <summary>
/// Sound effects by clip name. _none, Non and none all mean "no sound".
/// </summary>
public enum SeList
{
    _none,
    Non = _none,
    none = _none,
    BalloonDeflation, ColdStorageClose, ColdStorageOpen, door_check, DreamAnnounce, faucet_water_loop,
    footstep_wet, fuwan, GarbageCan, GasHeaterFire, GasHeaterOff, GasHeaterOn, gather, Gen_ClearCharacter,
    hatudensouti_switch, interphone, kitchenDoor_open1, malewater, mechanic06, MemoryDecoratorRobotButton,
    MovingBaggageBox_dispose, MovingBaggageBox_put, open, otu_otetyou, ph_grab, player_grab, rokuro1,
    RUMBLE_STRIP_0, RUMBLE_STRIP_1, se000, se044, SE36, Se_1_42_4, Se_1_82_5, se_62_5, SE_CASTANETS,
    SE_DRINK, SE_FIREWORKS, SE_MAGU, Se_Oven, Se_PotAction002, Se_SimpleClick001, Se_SprayWater,
    Se_SupplyWater, SE_VACUUM_ATTACH, SE_VACUUM_LOOP, SE_VACUUM_START, SE_VACUUM_STOP, SE_WAGON_HIT,
    SE_WAGON_MOVE, SeBathClose, SeBathOpen, seBreaker, seClosetClose, seClosetOpen, seFusumaClose,
    seFusumaOpen, seGiftBox, seKeyFanfare, seKeyget, seSmartPhoneTap1, signal, simmings, slide_code,
    stage2floor_switch, StrikeFire, SubmarineDimentionSwitch1, SubmarineGuideMessage, SubmarineGuideOn,
    Submit, switch_koutatsu, switch_st04_kabe, TerminalTypeLoop, tv_switch, Tyrannosaurus,
    washer_door_close, washer_door_open,
}
