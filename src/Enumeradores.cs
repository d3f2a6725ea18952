/*
 * Declares the enum types the program uses, most of them with a Description attribute that holds
 * display text, plus two reflection helpers that read those attributes. GetEnumDescription turns
 * one enum value into its Description text, or into its member name when it has none.
 * getListaEnum<T> turns a whole enum type into a sorted list of EnumModel rows. It fills each
 * row's description, order and category only from a TelaAcessoAttribute on the member.
 * TelaAcessoAttribute and EnumModel exist to carry that data from the enum fields to the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace IxdeFen
{
    /// <summary>
    /// Tags an enum field with a category, a display description and a sort order for getListaEnum.
    /// AllowMultiple is false, so a field holds at most one of these.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class TelaAcessoAttribute : Attribute
    {
        public string Descricao { get; set; }
        public int Ordem { get; set; }
        public string Categoria { get; set; }
        public TelaAcessoAttribute(string categoria, string descricao, int ordem)
        {
            Descricao = descricao;
            Ordem = ordem;
            Categoria = categoria;
        }
    }
    /// <summary>
    /// One row produced by getListaEnum. When the member has no TelaAcessoAttribute, Descricao and
    /// Categoria stay null and Ordem stays 0; only Valor is filled.
    /// </summary>
    public class EnumModel
    {
        public int Valor { get; set; }
        public string Descricao { get; set; }
        public int Ordem { get; set; }
        public string Categoria { get; set; }
    }
    public class Enumeradores
    {
        public enum TipoCliente
        {
            [System.ComponentModel.Description("Consumidor")]
            Consumidor = 1,
            
            [System.ComponentModel.Description("Distribuidor")]
            Distribuidor = 2,

            [System.ComponentModel.Description("Distribuidor (Activación Pendiente)")]
            DistribuidorAtivacaoPendente = 3
        }
        
        public enum TipoCarrinho
        {
            [System.ComponentModel.Description("VENTA ACTIVACIÓN")]
            ATIVACAO = 1,
            
            [System.ComponentModel.Description("VENTA")]
            VENDA = 2,

            [System.ComponentModel.Description("VENTA UPGRADE")]
            MIGRACAO = 3
        }
        
        public enum TipoProduto
        {
            /// <summary>
            /// getListaEnum skips values of zero or below, so NENHUM never appears in its lists;
            /// the same holds for every zero member below.
            /// </summary>
            NENHUM = 0,
            PRODUTO = 1,
            MATERIAL = 2,
            SERVICO = 3,
        }

        public enum TipoItemPromocao
        {
            PRODUTO = 1,
            KIT = 2,
            LINHADEPRODUTOS = 3,
            BRINDE = 4,
            COMPRA = 5,
            DESCONTO = 6,
            FAIXAVALOR = 7,
            FAIXAPONTO = 8
        }

        public enum TipoItemCaderno
        {
            PRODUTO = 1,
            KIT = 2,
            PROMOCAO = 3,
            LINHADEPRODUTOS = 4,
            ITENSKIT = 5
        }
        
        public enum TipoCategoriaSistema
        {
            NENHUM = 0,
            PROMOCAO = 1,
            LANCAMENTOS = 2,
            MAISVENDIDOS = 3
        }
        
        public enum TipoEntrega
        {
            [System.ComponentModel.Description("Direccion de Entrega")]
            EnviarParaMeuEndereco = 1,
            
            [System.ComponentModel.Description("Recojo en Almacén")]
            RetirarNoCentroDeDistribuicao = 2
        }
        
        public enum TipoLancamentoEstoque
        {
            [System.ComponentModel.Description("Saldo Estoque")]
            Saldo = 0,

            [System.ComponentModel.Description("Entrada Estoque")]
            Entrada = 1,

            [System.ComponentModel.Description("Contagem Estoque")]
            Contagem = 2,
            
            [System.ComponentModel.Description("Saída Estoque")]
            Saida = 3
        }

        public enum formaPagamento
        {
            [System.ComponentModel.Description("Pago en Almacén")]
            CentroDistribuicao = 1,
            
            [System.ComponentModel.Description("Giro Tigo")]
            GiroTigo = 2,

            [System.ComponentModel.Description("Depósito Bancario")]
            DepositoBancario = 3
        }
        
        public enum PedidoStatus
        {
            [System.ComponentModel.Description("Pedido Realizado")]
            PedidoRealizado = 1,
            
            [System.ComponentModel.Description("Pedido Anulado")]
            PedidoCancelado = 2,

            [System.ComponentModel.Description("Pendiente de Pago")]
            AguardandoPagamento = 3,

            [System.ComponentModel.Description("Pago Efectuado")]
            PagamentoConfirmado = 4,

            [System.ComponentModel.Description("Factura")]
            Factura = 5,

            [System.ComponentModel.Description("Transportadora")]
            Transportadora = 6,

            [System.ComponentModel.Description("Pedido Entregue")]
            PedidoEntregue = 7
        }
        
        public enum idStatusComentario
        {
            Novo = 1,
            Liberado = 2,
            Bloqueado = 3
        }

        public enum idStatusPagamentoGanho
        {
            /// <summary>
            /// Aberto is 0, so a list built by getListaEnum for this type holds only Pago.
            /// </summary>
            [System.ComponentModel.Description("NO PAGADOS")]
            Aberto = 0,

            [System.ComponentModel.Description("PAGADOS")]
            Pago = 1,
        }

        public enum PerguntaPelvofen
        {
            [System.ComponentModel.Description("Distribuidor")]
            Distribuidor = 1,

            [System.ComponentModel.Description("Recomendação")]
            Recomendacao = 2,

            [System.ComponentModel.Description("Redes Sociais")]
            RedesSociais = 3,

            [System.ComponentModel.Description("Publicidades")]
            Publicidades = 4,

            [System.ComponentModel.Description("Outros")]
            Outros = 5
        }

        public enum PerfilLogin
        {
            Cliente = 1,
            CentroDistribuicao = 2,
            Diretor = 3,
            Funcionario = 4,
            LojaFuncionario = 5,
            Consumidor = 6
        }

        /// <summary>
        /// Values are explicit and not consecutive, so converting an int to this type names a
        /// member only for these exact numbers; any other int gives an unnamed value.
        /// </summary>
        public enum Paises
        {
            PARAGUAY = 1,
            ANGOLA = 7,
            BOLIVIA = 32,
            BRASIL = 34,
            COLOMBIA = 55,
            EUA = 77,
            PORTUGAL = 87,
            ZIMBABWE = 267
        }

        /// <summary>
        /// The numbers here differ from TipoGrupoAcesso for members of the same name
        /// (Administradores is 3 here and 1 there, CentroDist is 5 here and 4 there), so converting
        /// between the two by number mixes them up.
        /// </summary>
        public enum GrupoAcesso
        {
            Desenvolvedores = 1,
            Funcionarios = 2,
            Administradores = 3,
            Distribuidor = 4,
            CentroDist = 5,
        }
        
        public enum TipoGrupoAcesso
        {
            Administradores = 1,
            Funcionarios = 2,
            Cliente = 3,
            CentroDist = 4
        }

        public enum Finalidade
        {
            DOCUMENTOS = 1,
            NF = 2,
            DocumentosPY = 4
        }
        
        public enum TipoGanho
        {
            Produtividade = 1,
            Ativacao = 2,
            TopClub = 3
        }
        
        public enum TipoProposta
        {
            Basica = 2,
            Master = 4,
            VIP = 5
        }
        
        public enum Regiao
        {
            Brasil = 1,
            Paraguay = 6
        }

        public enum Sistema
        {
            PelvofenWEB = 1,
            SRM = 2
        }

        /// <summary>
        /// Finds the field whose name equals value.ToString() and returns the first
        /// DescriptionAttribute text, or else the name. For example, PedidoStatus.PedidoCancelado
        /// gives "Pedido Anulado" and TipoProduto.SERVICO gives "SERVICO". The value must be a
        /// defined member: an undefined number prints as digits, no field has that name, and
        /// GetField returns null, so the call throws.
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            System.ComponentModel.DescriptionAttribute[] attributes = (System.ComponentModel.DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
            if (attributes.Length == 0)
                return value.ToString();
            else
                return attributes[0].Description;
        }

        /// <summary>
        /// Walks Enum.GetValues in ascending value order and builds one EnumModel for each member
        /// above zero. The list is then sorted by Categoria and then by Ordem. T must be an enum
        /// whose underlying type is int: Enum.GetValues rejects a type that is not an enum, and the
        /// (int) unboxing fails for other underlying types.
        /// </summary>
        public static List<EnumModel> getListaEnum<T>()
        {
            Type tipo = typeof(T);
            List<EnumModel> lista = new List<EnumModel>();

            foreach (var item in Enum.GetValues(tipo))
            {
                if ((int)item > 0)
                {
                    EnumModel enumm = new EnumModel();
                    var attribs = (Attribute[])item.GetType().GetField(item.ToString()).GetCustomAttributes(typeof(Attribute), false);
                    enumm.Valor = (int)item;
                    foreach (Attribute atr in attribs)
                    {
                        // TypeId on a plain attribute is its runtime type, so only an exact
                        // TelaAcessoAttribute matches, not a subclass of it.
                        if (atr.TypeId == typeof(TelaAcessoAttribute))
                        {
                            TelaAcessoAttribute t = (TelaAcessoAttribute)atr;
                            enumm.Ordem = t.Ordem;
                            enumm.Descricao = t.Descricao;
                            enumm.Categoria = t.Categoria;
                        }
                    }
                    lista.Add(enumm);
                }
            }
            // A null Categoria sorts before any text, and OrderBy is stable. So members without
            // TelaAcessoAttribute (null category, order 0) come first, in their ascending value
            // order, ahead of the tagged ones.
            return lista.OrderBy(u => u.Categoria).ThenBy(u => u.Ordem).ToList();
        }
    }
}
