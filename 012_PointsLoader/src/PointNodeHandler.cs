/*
 * A handler consumes point batches: Base forwards Handle and Close to the abstract vHandle and
 * vClose that subclasses supply. Recap.Reader calls Handle once per batch and then Close once,
 * after the last batch.
 */
using System.Windows.Media.Media3D;

namespace PointsLoader
{
    public static class PointNodeHandler
    {
        public abstract class Base : I, IRO
        {
            public Base()
            {

            }


            protected abstract void vClose();

            protected abstract void vHandle(PointNodeCollection.I pointCollection);

            public void Handle(PointNodeCollection.I pointCollection)
            {
                vHandle(pointCollection);
            }

            public void Close()
            {
                vClose();
            }
        }

        public interface IRO
        {
           
        }

        public interface I : IRO
        {
            void Handle(PointNodeCollection.I pointCollection);
            void Close();
        }
    }
}
