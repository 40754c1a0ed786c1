/*
 * Holds a working copy of graphics settings data for runtime editing. initSettings replaces it
 * with a field-by-field reflection copy of the given data, so writing fields on the copy leaves
 * the original's fields alone. Properties are not copied, and reference-typed field values end up
 * shared by both objects.
 */
using System.Reflection;

namespace GameGraphics
{
    public class RuntimeGraphicsSettings : IRuntimeGraphicsSettings
    {
        public GraphicsSettings.Data graphicsSettings { get; private set; }

        public void initSettings(GraphicsSettings.Data original)
        {
            graphicsSettings = CloneSettings(original);
        }

        private GraphicsSettings.Data CloneSettings(GraphicsSettings.Data original)
        {
            GraphicsSettings.Data clone = new GraphicsSettings.Data();

            FieldInfo[] originalFields = original.GetType().GetFields();
            System.Type cloneType = clone.GetType();

            foreach (FieldInfo field in originalFields)
            {
                FieldInfo targetField = cloneType.GetField(field.Name);

                if (targetField != null)
                {
                    targetField.SetValue(clone, field.GetValue(original));
                }
            }

            return clone;
        }
    }
}
