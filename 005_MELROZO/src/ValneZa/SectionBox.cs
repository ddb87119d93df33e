namespace ValneZa
{
    /// <summary>A section box: its center, its rotation as Euler angles (radians, see MELROZOEulerAngles) and its size along its own axes.</summary>
    public interface ISectionBox
    {
        IPoint3D Center { get; }
        IPoint3D Rotation { get; }
        IPoint3D Size { get; }
    }

    public static class SectionBox
    {
        public static ISectionBox Create(IPoint3D iCenter, IPoint3D iRotation, IPoint3D iSize)
        {
            return new Concrete(iCenter, iRotation, iSize);
        }

        private class Concrete : ISectionBox
        {
            public Concrete(IPoint3D iCenter, IPoint3D iRotation, IPoint3D iSize)
            {
                Center = iCenter;
                Rotation = iRotation;
                Size = iSize;
            }

            public IPoint3D Center { get; }
            public IPoint3D Rotation { get; }
            public IPoint3D Size { get; }
        }
    }
}
