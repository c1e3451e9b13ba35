/*
 * Marked obsolete; holds totem data, including id, path, chip amount and minimum level, as plain
 * properties with no JSON reading of its own.
 */
using System;

namespace calrario.model
{
    [Obsolete("Haxe canvasta kullaniliyor")]
    public class TotemModel
    {
        public bool Success { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public int TotemId { get; set; }
        public string Path { get; set; }
        public long Chip { get; set; }
        public int MinLevelId { get; set; }
        public string Created { get; set; }
    }
}
