using System;
using System.Collections.Generic;

namespace DorreRel
{
  /// <summary>
  /// Existencia y valor de un artículo en un almacén, llevados movimiento por movimiento en orden
  /// de fecha (valuación perpetua). Métodos: "C" costo promedio (cada entrada suma sus unidades a
  /// su costo y cada salida sale al promedio del momento), "P" PEPS (salen primero las unidades
  /// que entraron primero), "U" UEPS (salen primero las que entraron al último) y "UC" último costo
  /// (la existencia al costo de la última entrada). Una existencia negativa o nula vale 0; las
  /// unidades que salen sin haber entrado se descuentan de las primeras que entren después.
  /// </summary>
  public class TmspValuacionInventario
  {
    private readonly string FMetodo;
    // Capas de PEPS/UEPS: unidades que siguen en existencia de cada entrada, con su costo.
    private readonly List<decimal[]> FCapas = new List<decimal[]>();
    private decimal FValorPromedio;
    private decimal FUltimoCosto;

    public TmspValuacionInventario(string AMetodo)
    {
      FMetodo = AMetodo;
    }

    public decimal Unidades { get; private set; }

    public decimal Valor
    {
      get
      {
        if (Unidades <= 0)
          return 0;
        decimal lValor;
        switch (FMetodo)
        {
          case "C":
            lValor = FValorPromedio;
            break;
          case "UC":
            lValor = Unidades * FUltimoCosto;
            break;
          default:
            lValor = 0;
            foreach (decimal[] lCapa in FCapas)
              lValor += lCapa[0] * lCapa[1];
            break;
        }
        return Math.Round(lValor, 2, MidpointRounding.AwayFromZero);
      }
    }

    public void Agregar(bool AEsEntrada, decimal AUnidades, decimal ACostoUnitario)
    {
      if (AEsEntrada)
        Entrada(AUnidades, ACostoUnitario);
      else
        Salida(AUnidades);
    }

    private void Entrada(decimal AUnidades, decimal ACosto)
    {
      // Lo que entra cubre primero lo que salió sin existencia.
      decimal lQuedan = Math.Min(AUnidades, Unidades + AUnidades);
      Unidades += AUnidades;
      FUltimoCosto = ACosto;
      if (lQuedan <= 0)
        return;
      FValorPromedio += lQuedan * ACosto;
      FCapas.Add(new[] { lQuedan, ACosto });
    }

    private void Salida(decimal AUnidades)
    {
      FValorPromedio = Unidades > AUnidades ? FValorPromedio * (Unidades - AUnidades) / Unidades : 0;
      Unidades -= AUnidades;
      decimal lPorSacar = AUnidades;
      while (lPorSacar > 0 && FCapas.Count > 0)
      {
        decimal[] lCapa = FMetodo == "U" ? FCapas[FCapas.Count - 1] : FCapas[0];
        decimal lSale = Math.Min(lPorSacar, lCapa[0]);
        lCapa[0] -= lSale;
        lPorSacar -= lSale;
        if (lCapa[0] == 0)
          FCapas.Remove(lCapa);
      }
    }
  }
}
