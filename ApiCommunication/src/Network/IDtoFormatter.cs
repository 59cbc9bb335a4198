/*
 * Converts a DTO to bytes and a string back to an object of a given type.
 */
using System;

namespace ApiCommunication.Network {
  public interface IDtoFormatter {
    object Deserialize(Type type, string strData);
    byte[] Serialize(object dto);
  }
}
