namespace AppTurismo.ServerAdapters
{
    /// <summary>
    /// THIS ENUM IS MANUALLY ADDED TO THE CODE
    /// COULD BREAK BECAUSE ADMIN IS NOT NECESSARILY CONSISTENT
    /// </summary>
    internal enum Towns
    {
        /// <summary>
        /// -1 is also the default Comune in EventProgramming and VALTETIAPoi.
        /// </summary>
        Altro = -1,
        Campofilone = 108,
        Monte_San_Giusto = 43,
        Montegranaro = 110,
        Pedaso = 111,
        Porto_San_Giorgio =109
    }
}
