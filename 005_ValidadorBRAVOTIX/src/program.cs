/*
 * Starts the folder-polling validator and keeps the process alive until a key is pressed.
 */
using System;

namespace ValidadorBRAVOTIX
{
    class program
    {
        static void Main(string[] args)
        {
            Validador validador = new Validador();
            validador.IniciarValidacion();
            Console.ReadKey();
        }
    }
}
