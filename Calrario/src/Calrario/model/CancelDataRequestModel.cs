/*
 * Reads the "success" flag into Success after the base JsonModel deserialization.
 */
using Velleza;

namespace Calrario.model {
    public class CancelDataRequestModel: JsonModel {
        public bool Success;

        public override void Deserialize(object json) {
            base.Deserialize(json);
            Success = TypeExtensions.ToBool(json, "success");
        }
    }
}
