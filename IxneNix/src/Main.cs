/*
 * Shared constants: an enum of device kinds, plus integer codes for variable types and system
 * command types, which are kept as plain int constants rather than enums.
 */
using System;

namespace IxneNix
{
    public enum DeviceType
    {
        Groundstation,
        Satellite,
        NoDevice
    }
    public static class VariableType
    {
        public const int String = 0;
        public const int Number = 1;
        public const int UIElement = 2;
    }

    public static class SystemCommandType
    {
        public const int UICommand = 0;
        public const int SatelliteCommand = 1;
        public const int BackEndCommand = 2;
        public const int Assigment = 3;
    }
}
